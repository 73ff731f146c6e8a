using System;
using Basler.Pylon.Internals.Native;
using System.Diagnostics;

namespace Basler.Pylon.Internals
{
    /// <summary>
    /// Ensures, that the reference counter of a transport layer instance is decremented
    /// accordingly to the managed TransportLayer instance Dispose() call.
    /// This class is a C# only class without an unmanaged counterpart.
    /// </summary>
    internal class AutoTlReleaser : IDisposable
    {
        private ITransportLayer _transportLayer;

        /// <summary>
        /// Creates an AutoTlReleaser instance.
        /// </summary>
        /// <param name="transportLayer">Transport layer object that must be released.</param>
        public AutoTlReleaser(ITransportLayer transportLayer)
        {
            // Null is rejected here, so the assert below cannot fail.
            _transportLayer = transportLayer ?? throw new ArgumentNullException(nameof(transportLayer));
            Debug.Assert(transportLayer != null, "transportLayer must be of type ITransportLayer");
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the transport layer object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        private bool disposed = false;

        /// <summary>
        /// Release runs even when disposing is false. An undisposed releaser still releases the
        /// transport layer, on the finalizer thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // Release unmanaged resources
            if (_transportLayer != null)
            {
                new Native.TlFactory().ReleaseTl(_transportLayer);
                // Clearing the reference makes a second call skip ReleaseTl.
                _transportLayer = null;
            }

            disposed = true;
        }

        // Finalizer (destructor) for when the object is garbage collected
        ~AutoTlReleaser()
        {
            Dispose(false);
        }
    }
}
