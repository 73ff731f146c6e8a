/*
 * Wraps a node-map command node. Execute triggers it under the parent state tracker's lock, and
 * IsExecuting polls whether it has finished. Before Attach supplies the node, Execute does nothing
 * and IsExecuting reports false.
 */
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    internal class GenApiCommandParameter : GenApiParameter, ICommandParameter
    {
        #region Constructors

        public GenApiCommandParameter(string name, string wrapperName, ObjectStateTracker parentState) : base(name, wrapperName, parentState)
        {
        }

        #endregion

        #region Disposing

        /// <summary>
        /// Same guard as the other parameters: repeated calls are no-ops, and the command is
        /// released only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Release owned objects.
                    _command?.Dispose();
                    _command = null;
                }

                base.Dispose(disposing);
                _disposed = true;
            }
        }

        #endregion

        #region Other Methods

        public virtual void Execute()
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                RaiseExceptionIfNotWritable();

                _command?.Execute(true);
            }
        }

        /// <summary>
        /// Only the disposal check throws up front. Every other unusable case, such as no attached
        /// command, no node or an unreadable node, returns false instead of reaching the native
        /// poll.
        /// </summary>
        public virtual bool IsExecuting()
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();

                // 'DeviceReset' has always thrown a GenApi exception on our cameras.
                if (string.Compare(Name, "DeviceReset", true) == 0)
                {
                    // The name match ignores case, so any casing of DeviceReset skips the native
                    // poll.
                    return false;
                }

                if (_command == null)
                {
                    return false;
                }

                if (_node == null)
                {
                    return false;
                }

                if (Global.IsReadable(_node) == false)
                {
                    return false;
                }

                // Running means not yet done, so IsDone(true) returning false yields true here.
                return !_command.IsDone(true);
            }
        }

        #endregion

        #region Overrides

        public override bool Attach(INodeMap nodeMap)
        {
            _command = AttachImpl<ICommand>(nodeMap);
            return _command != null;
        }

        /// <summary>
        /// Reports IsExecuting rather than a stored value, since a command holds no value of its
        /// own; any exception becomes null.
        /// </summary>
        protected override object GetValueAsObject()
        {
            try
            {
                return IsExecuting();
            }
            catch
            {
                return null;
            }
        }

        #endregion

        #region Member Variables

        // Underlying pylon object for this parameter.
        private ICommand _command = null;
        private bool _disposed = false;
        #endregion
    }
}
