/*
 * Routes disposal of a camera info object through a managed or an unmanaged cleanup hook, and
 * every path ends in the base class Dispose.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Basler.Pylon
{
    internal class CCameraInfoImpl : InfoImpl, ICameraInfo, IDisposable
    {
        private void DisposeManaged()
        {
        }

        private void DisposeUnmanaged()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // True takes the managed hook and false takes the unmanaged one; both hooks are empty
            // here, so base disposal does all the work.
            if (disposing)
            {
                try
                {
                    DisposeManaged();
                }
                finally
                {
                    // Putting this in a finally block lets base cleanup run even if the hook
                    // throws.
                    base.Dispose(disposing);
                }
            }
            else
            {
                try
                {
                    DisposeUnmanaged();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        public sealed override void Dispose()
        {
            Dispose(true);
            // This comes after Dispose(true), so the runtime will not finalize the object later.
            GC.SuppressFinalize(this);
        }
    }
}
