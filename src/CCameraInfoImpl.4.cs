/*
 * Gives camera info objects the dispose pattern on top of InfoImpl. The public Dispose takes the
 * managed path and then suppresses finalization, while the protected overload picks the managed or
 * unmanaged step by its flag.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;


namespace Basler.Pylon
{
    internal class CCameraInfoImpl : InfoImpl, ICameraInfo, IDisposable
    {
        private void DisposeManagedResources()
        {
        }

        private void DisposeUnmanagedResources()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Dispose of managed resources.	
                    DisposeManagedResources();
                }
                finally
                {
                    // Placed in finally so the base class still releases its state even if the
                    // managed step throws.
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    // Dispose of unmanaged resources
                    DisposeUnmanagedResources();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        public override sealed void Dispose()
        {
            Dispose(true);
            // Comes after Dispose(true), so finalization is skipped only once cleanup has run.
            GC.SuppressFinalize(this);
        }
    }
}
