/*
 * Gives interface info objects the same dispose pattern over InfoImpl. Calling Dispose() runs the
 * managed step and then turns off finalization, while a false flag runs only the unmanaged step.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;


namespace Basler.Pylon
{
    internal class CInterfaceInfoImpl : InfoImpl, IInterfaceInfo, IDisposable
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
                    // The finally block hands the base class the same false flag even when the
                    // unmanaged step throws.
                    base.Dispose(false);
                }
            }
        }

        public override sealed void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after cleanup keeps the finalizer from running
            // Dispose(false) a second time.
            GC.SuppressFinalize(this);
        }
    }
}
