using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;

namespace Basler.Pylon
{
    /// <summary>
    /// Represents a class that contains information about a Transport Layer interface (e.g. for GigE, the network card).
    /// </summary>
    internal class CInterfaceInfoImpl : InfoImpl, IInterfaceInfo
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
                    // The base disposal sits in finally, so an exception from managed cleanup
                    // cannot skip releasing the base record's resources.
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    DisposeUnmanagedResources();
                }
                finally
                {
                    // Reached on the non-disposing path, where only unmanaged cleanup has run
                    // before the base is released.
                    base.Dispose(false);
                }
            }
        }

        /// <summary>
        /// Frees the resources.
        /// </summary>
        public sealed override void Dispose()
        {
            // Runs the disposing-true branch first, then suppresses finalization so the
            // disposing-false branch never runs for an already disposed object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
