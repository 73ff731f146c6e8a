using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;

namespace Basler.Pylon
{
    /// <summary>
    /// A class that holds information about a camera.
    /// </summary>
    internal class CCameraInfoImpl : InfoImpl, ICameraInfo
    {
        #region Dispose
        private void DisposeManagedResources()
        {
        }

        private void DisposeUnmanagedResources()
        {
        }

        /// <summary>
        /// For internal use, only. Called by the dispose method.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Dispose managed resources.
                    DisposeManagedResources();
                }
                finally
                {
                    // Placed in finally so the base record still releases its resources even if
                    // the managed cleanup throws.
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    // When disposing is false, only unmanaged cleanup runs; managed objects must
                    // not be touched on that path.
                    DisposeUnmanagedResources();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        /// <summary>
        /// Frees the resources.
        /// </summary>
        public sealed override void Dispose()
        {
            // Disposes with disposing true, so the managed branch runs and the base releases its
            // resources exactly as an explicit call would.
            Dispose(true);
            // Suppressing finalization afterwards keeps the finalizer path (disposing false) from
            // running again once cleanup is done.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
