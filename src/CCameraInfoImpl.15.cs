/*
 * Implements the dispose pattern for a camera info class: the public Dispose takes the managed
 * path and stops finalization, while the protected override picks managed or unmanaged cleanup and
 * then passes the same flag to the base class.
 */
using System;
using System.Runtime.InteropServices;

namespace Basler.Pylon
{
    internal class CCameraInfoImpl : InfoImpl, ICameraInfo, IDisposable
    {

        #region Dispose

        /// <summary>
        /// The attribute lets exception handling in this method observe corrupted-state exceptions
        /// raised from native code.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The finally block runs base.Dispose(true) even if the managed cleanup throws.
                try
                {
                    // Dispose managed resources.
                    Dispose_Managed_Resources();
                }
                finally
                {
                    // Allow base class to dispose.
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    // Dispose unmanaged resources.
                    Dispose_Unmanaged_Resources();
                }
                finally
                {
                    // Allow base class to dispose.
                    base.Dispose(false);
                }
            }
        }

        public override sealed void Dispose()
        {
            Dispose(true);
            // Suppressing finalization here stops a later finalizer call from disposing again with
            // disposing set to false.
            GC.SuppressFinalize(this);
        }
        #endregion Dispose

        #region Dispose Methods
        private void Dispose_Managed_Resources()
        {
        }

        private void Dispose_Unmanaged_Resources()
        {
        }
        #endregion Dispose Methods
    }
}
