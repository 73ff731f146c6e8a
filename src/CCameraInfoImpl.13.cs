/*
 * Implements disposal for a camera info object. Explicit disposal and finalization both go through
 * Dispose(bool), which runs a local release step and then hands off to the base class.
 */
namespace Basler.Pylon
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security;
    using System.Security.Permissions;

    internal class CCameraInfoImpl : InfoImpl, ICameraInfo, IDisposable
    {
        public sealed override void Dispose()
        {
            this.Dispose(true);
            // Runs only after Dispose(true) has finished, so the object is not also finalized once
            // explicit cleanup is done.
            GC.SuppressFinalize(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.ReleaseManaged();
                }
                finally
                {
                    // The finally block makes the base cleanup run even if ReleaseManaged throws.
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    this.ReleaseUnmanaged();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        private void ReleaseManaged()
        {
        }

        private void ReleaseUnmanaged()
        {
        }
    }
}
