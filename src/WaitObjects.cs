using Basler.Pylon.Internals;
using System;

namespace Basler.Pylon
{
    /// <summary>
    ///     This class can be used by the user to track several <see cref="Basler.Pylon.IWaitObject"/> instances.
    /// </summary>
    public class WaitObjects : IDisposable
    {
        /// <summary>
        /// The native wait object set is owned by this wrapper and is disposed only through
        /// Dispose(true). Every method forwards to it.
        /// </summary>
        private readonly Internals.Native.WaitObjects _wrapped;
        private bool _disposed;

        /// <summary>
        /// Creates a new instance of this class.  
        /// </summary>
        public WaitObjects()
        {
            _wrapped = new Internals.Native.WaitObjects();
        }

        /// <summary>
        ///     Adds a <see cref="Basler.Pylon.IWaitObject"/> instance.  
        /// </summary>
        public uint Add(IWaitObject waitObject)
        {
            return _wrapped.Add(waitObject);
        }

        /// <summary>
        ///     Removes all <see cref="Basler.Pylon.IWaitObject"/> instances.  
        /// </summary>
        public void RemoveAll()
        {
            _wrapped.RemoveAll();
        }

        /// <summary>
        ///     Waits until the included <see cref="Basler.Pylon.IWaitObject"/>s are signaled 
        ///     indicating that all the <see cref="Basler.Pylon.IWaitObject"/> instances have been signaled or
        ///     the time-out interval elapses.
        /// </summary>
        public bool WaitForAll(uint timeout)
        {
            return _wrapped.WaitForAll(timeout);
        }

        /// <summary>
        ///     Waits until one of the <see cref="Basler.Pylon.IWaitObject"/> instances is signaled 
        ///     indicating that any of the <see cref="Basler.Pylon.IWaitObject"/> objects have been signaled or
        ///     the time-out interval elapses.
        /// </summary>
        public bool WaitForAny(
            uint timeout, // [in] time to wait in milliseconds
            out uint index

        )
        {
            return _wrapped.WaitForAny(timeout, out index);
        }

        /// <summary>
        ///     Waits until the included <see cref="Basler.Pylon.IWaitObject"/>s are signaled 
        ///     indicating that all the <see cref="Basler.Pylon.IWaitObject"/> instances have been signaled or
        ///     the time-out interval elapses.
        /// </summary>
        public WaitResult WaitForAllEx(
            uint timeout, // [in] time to wait in milliseconds
            bool isAlertable
        )
        {
            return _wrapped.WaitForAllEx(timeout, isAlertable);
        }

        /// <summary>
        ///     Waits until one of the <see cref="Basler.Pylon.IWaitObject"/> instances is signaled 
        ///     indicating that any of the <see cref="Basler.Pylon.IWaitObject"/> objects have been signaled or
        ///     the time-out interval elapses.
        /// </summary>
        public WaitResult WaitForAnyEx(
            uint timeout, // [in] time to wait in milliseconds
            bool isAlertable,
            out uint index

        )
        {
            return _wrapped.WaitForAnyEx(timeout, isAlertable, out index);
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the internally-held resources associated with this instance.  
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because Dispose has already done its work.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destroys the instance and frees internally-held resources.  
        /// </summary>
        ~WaitObjects()
        {
            // Passing false means the wrapped object is left alone on the finalizer thread,
            // because it may already have been finalized.
            Dispose(false);
        }

        /// <summary>
        /// Disposes the instance if it is being disposed of explicitly.  
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing. Derived classes override this method and should call the
            // base.
            if (!_disposed)
            {
                if (disposing)
                {
                    _wrapped.Dispose();
                }

                // Set on both paths, so a finalized instance also counts as disposed.
                _disposed = true;
            }
        }

        #endregion IDisposable Members
    }
}
