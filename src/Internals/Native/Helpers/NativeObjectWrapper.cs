using System.Reflection;

namespace Basler.Pylon.Internals.Native.Helpers
{
    /// <summary>
    /// Base of the wrappers over one native object. Every level of a wrapper hierarchy keeps its
    /// own pointer and pushes the root pointer down here; Dispose frees the native object once,
    /// and only when the wrapper owns it.
    /// </summary>
    internal abstract class NativeObjectWrapper : PInvoker, IDisposable
    {
        private readonly bool _shouldManageNativeMemory;
        private bool _disposed;

        /// <summary>
        /// For wrappers that create their native object, so they own it.
        /// </summary>
        protected NativeObjectWrapper()
            : this(IntPtr.Zero, true)
        {
        }

        protected NativeObjectWrapper(IntPtr nativeObject, bool shouldManageNativeMemory)
        {
            NativeObject = nativeObject;
            _shouldManageNativeMemory = shouldManageNativeMemory;
        }

        internal IntPtr NativeObject { get; set; }

        private protected abstract void FreeNativeObject();

        private protected virtual IntPtr CastToParent()
        {
            return NativeObject;
        }

        private protected virtual IntPtr DynamicCastNative(string toType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The native object seen as the derived interface toType, or zero when it is none.
        /// </summary>
        internal IntPtr DynamicCast(string toType)
        {
            return DynamicCastNative(toType);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            _disposed = true;
            if (_shouldManageNativeMemory && NativeObject != IntPtr.Zero)
                FreeNativeObject();
        }
    }

    /// <summary>
    /// Base of wrappers whose native object is shared by copies: the last copy released frees it.
    /// </summary>
    internal abstract class SharedNativeObjectWrapper : IDisposable
    {
        private sealed class Counter
        {
            public int Count = 1;
        }

        private Counter _counter = new Counter();
        private bool _released;

        protected SharedNativeObjectWrapper()
        {
        }

        protected SharedNativeObjectWrapper(IntPtr nativeObject)
        {
            NativeObject = nativeObject;
        }

        protected SharedNativeObjectWrapper(SharedNativeObjectWrapper other)
        {
            lock (other._counter)
            {
                _counter = other._counter;
                _counter.Count++;
                NativeObject = other.NativeObject;
                _released = other._released;
            }
        }

        protected IntPtr NativeObject { get; set; }

        /// <summary>
        /// Takes a pointer the native side returned. The same pointer again keeps the current state.
        /// </summary>
        protected void Initialize(IntPtr nativeObject)
        {
            if (nativeObject == NativeObject && !_released)
                return;
            FreeNativeObject();
            _counter = new Counter();
            _released = false;
            NativeObject = nativeObject;
        }

        public bool IsReleased => _released || NativeObject == IntPtr.Zero;

        /// <summary>
        /// True when no other copy shares the native object.
        /// </summary>
        public bool IsSingle
        {
            get { lock (_counter) return _counter.Count == 1; }
        }

        /// <summary>
        /// Releases this copy; the last copy frees the native object.
        /// </summary>
        public void FreeNativeObject()
        {
            if (IsReleased)
                return;
            bool last;
            lock (_counter)
                last = --_counter.Count == 0;
            _released = true;
            if (last)
                FreeSharedNativeObject();
            else
                NativeObject = IntPtr.Zero;
        }

        protected abstract void FreeSharedNativeObject();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            FreeNativeObject();
        }
    }

    /// <summary>
    /// Base of managed objects that native code calls back (buffer factory, external lock). The
    /// Wrapper holds the delegates handed to native code and the native proxy.
    /// </summary>
    internal abstract class CallableObject : IDisposable
    {
        private NativeObjectWrapper _wrapper;

        protected CallableObject()
        {
        }

        internal T GetWrapper<T>() where T : class
        {
            return _wrapper as T;
        }

        public void Dispose()
        {
            var wrapper = _wrapper;
            _wrapper = null;
            wrapper?.Dispose();
        }

        internal abstract class Wrapper<THandler, TDelegates> : NativeObjectWrapper
            where THandler : CallableObject
            where TDelegates : class
        {
            private TDelegates _delegates;

            protected Wrapper(THandler handler)
            {
                Handler = handler;
                handler._wrapper = this;
            }

            public THandler Handler { get; }

            /// <summary>
            /// Built once: this instance keeps the delegates handed to native code alive.
            /// </summary>
            internal TDelegates Delegates => _delegates ??= BuildDelegates();

            internal new IntPtr NativeObject
            {
                get => base.NativeObject;
                set => base.NativeObject = value;
            }

            protected abstract TDelegates BuildDelegates();

            /// <summary>
            /// Runs action on the handler; an exception goes back to native code as a record.
            /// </summary>
            public void Propagate(Action<THandler> action, ref IntPtr exception)
            {
                exception = IntPtr.Zero;
                try
                {
                    action(Handler);
                }
                catch (Exception e)
                {
                    exception = ExceptionDetailsPointerBuilder.Build(e);
                }
            }
        }
    }

    /// <summary>
    /// Base of the camera event handlers; the Wrapper maps the native camera back to the managed one.
    /// </summary>
    internal class BaseEventHandler : CallableObject
    {
        internal abstract class Wrapper<TSource, THandler, TDelegates> : CallableObject.Wrapper<THandler, TDelegates>
            where TSource : NativeObjectWrapper
            where THandler : BaseEventHandler
            where TDelegates : class
        {
            private readonly Dictionary<IntPtr, TSource> _sources = new Dictionary<IntPtr, TSource>();

            protected Wrapper(THandler handler)
                : base(handler)
            {
            }

            internal void RegisterSource(TSource source)
            {
                lock (_sources)
                    _sources[source.NativeObject] = source;
            }

            internal void DeregisterSource(TSource source)
            {
                lock (_sources)
                    _sources.Remove(source.NativeObject);
            }

            public void Propagate(IntPtr source, Action<THandler, TSource> action, ref IntPtr exception)
            {
                TSource managedSource;
                lock (_sources)
                    _sources.TryGetValue(source, out managedSource);
                Propagate(h => action(h, managedSource), ref exception);
            }

            /// <summary>
            /// Null when the handler does not override methodName, so native code skips the event.
            /// </summary>
            protected TDelegate BuildDelegateIfNeeded<TDelegate>(string methodName, Func<TDelegate> factory) where TDelegate : class
            {
                var method = Handler.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
                return method != null && method.GetBaseDefinition().DeclaringType != method.DeclaringType ? factory() : null;
            }
        }
    }
}
