/*
 * Wraps a node-map boolean node as a parameter whose reads and writes run under the parent state
 * tracker's lock after disposal and access checks. Attach must supply the node first; until then
 * writes do nothing and reads return false.
 */
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    internal class GenApiBooleanParameter : GenApiParameter, IBooleanParameter
    {
        private IBoolean _boolean;
        private bool _disposed = false;

        #region Constructors

        public GenApiBooleanParameter(string name, string wrapperName, ObjectStateTracker parentState) : base(name, wrapperName, parentState)
        {
        }

        #endregion

        #region Disposing

        /// <summary>
        /// Guarded by _disposed, so a second call does nothing. The native node is released only
        /// when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Release owned objects.
                    _boolean?.Dispose();
                    _boolean = null;
                }

                base.Dispose(disposing);
                _disposed = true;
            }
        }

        #endregion

        #region Other Methods

        public virtual void SetValue(bool value)
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                RaiseExceptionIfNotWritable();

                _boolean?.SetValue(value, true);
            }
        }

        public virtual bool GetValue()
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                RaiseExceptionIfNotReadable();
                // false is also the result when no node is attached, so it cannot distinguish that
                // case from a real false value.
                bool ret = false;

                if (_boolean != null)
                {
                    ret = _boolean.GetValue(false, false);
                }

                return ret;
            }
        }

        #endregion

        #region Overrides

        public override bool Attach(INodeMap nodeMap)
        {
            _boolean = AttachImpl<IBoolean>(nodeMap);
            return _boolean != null;
        }

        /// <summary>
        /// Boxes the current value, turning any exception from GetValue into null instead of
        /// propagating it.
        /// </summary>
        protected override object? GetValueAsObject()
        {
            try
            {
                return GetValue();
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
