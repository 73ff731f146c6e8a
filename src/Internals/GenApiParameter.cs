using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals
{
    /// <summary>
    /// A parameter of one node-map group: the base of the typed parameters, and the plain parameter
    /// for nodes of other types and for names that are not found. Every public call locks the
    /// parent's state tracker and tags exceptions with its name.
    /// </summary>
    internal class GenApiParameter : IParameter, IDisposable
    {
        // Typed node wrappers by node interface; the native node belongs to its node map.
        private static readonly Dictionary<Type, Func<IntPtr, IBase>> _typedWrappers = new Dictionary<Type, Func<IntPtr, IBase>>
        {
            [typeof(IValue)] = p => new IValue.Wrapper(p),
            [typeof(IInteger)] = p => new IInteger.Wrapper(p),
            [typeof(IFloat)] = p => new IFloat.Wrapper(p),
            [typeof(IEnumeration)] = p => new IEnumeration.Wrapper(p),
            [typeof(IBoolean)] = p => new IBoolean.Wrapper(p),
            [typeof(ICommand)] = p => new ICommand.Wrapper(p),
            [typeof(IString)] = p => new IString.Wrapper(p),
            [typeof(IRegister)] = p => new IRegister.Wrapper(p),
            [typeof(IPort)] = p => new IPort.Wrapper(p, false),
            [typeof(ICategory)] = p => new ICategory.Wrapper(p),
            [typeof(ISelector)] = p => new ISelector.Wrapper(p, false),
        };

        protected ObjectStateTracker _parentState;
        protected INode _node;
        private readonly string _wrapperName;
        private bool _parameterDisposed;

        public GenApiParameter(string name, string wrapperName, ObjectStateTracker parentState)
        {
            Name = name;
            _wrapperName = wrapperName;
            _parentState = parentState;
        }

        public string Name { get; }

        /// <summary>
        /// The node seen as the node interface T, or null when it is of another type.
        /// </summary>
        internal static T CastNode<T>(INode node) where T : class, IBase
        {
            if (node == null || node is T)
                return node as T;
            IntPtr typed = ((NativeObjectWrapper)node).DynamicCast(typeof(T).Name);
            return typed == IntPtr.Zero ? null : (T)_typedWrappers[typeof(T)](typed);
        }

        /// <summary>
        /// Looks the node up by name in nodeMap (null detaches) and returns it as T, or null when the
        /// name is missing or the node has another type; then _node is null too, so the parameter
        /// reports itself not available.
        /// </summary>
        protected T AttachImpl<T>(INodeMap nodeMap) where T : class, IBase
        {
            INode node = nodeMap?.GetNode(Name);
            T typed = CastNode<T>(node);
            _node = typed == null ? null : node;
            return typed;
        }

        public virtual bool Attach(INodeMap nodeMap)
        {
            return AttachImpl<INode>(nodeMap) != null;
        }

        public virtual void ParseAndSetValue(string value)
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                RaiseExceptionIfNotWritable();
                CastNode<IValue>(_node)?.FromString(value, true);
            }
        }

        protected virtual object GetValueAsObject()
        {
            return null;
        }

        protected void RaiseExceptionIfDisposed()
        {
            if (_parameterDisposed || _parentState.ObjectState == State.Disposed)
            {
                throw new ObjectDisposedException(Name, "The parameter or its parent has been disposed.").SetExceptionSource(_parentState.Name);
            }
        }

        protected void RaiseExceptionIfNotReadable()
        {
            if (!Global.IsReadable(_node))
            {
                throw new InvalidOperationException(NotAccessibleMessage("readable")).SetExceptionSource(_parentState.Name);
            }
        }

        protected void RaiseExceptionIfNotWritable()
        {
            if (!Global.IsWritable(_node))
            {
                throw new InvalidOperationException(NotAccessibleMessage("writable")).SetExceptionSource(_parentState.Name);
            }
        }

        private string NotAccessibleMessage(string access)
        {
            return _node == null
                ? $"The parameter '{_wrapperName}/{Name}' is not available."
                : $"The parameter '{_wrapperName}/{Name}' is not {access}.";
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _node = null;
            _parameterDisposed = true;
        }
    }
}
