/*
 * Disposal for camera info objects: the public Dispose takes the explicit path and suppresses
 * finalization, while Dispose(bool) picks a cleanup hook by path before handing off to the base
 * class.
 */
using System;
using System.Security;

namespace Basler.Pylon {
    class CCameraInfoImpl : InfoImpl, ICameraInfo {

        // Implementation of Dispose
        private void DisposeB()
        {
        }

        private void DisposeU()
        {
        }

        protected override void Dispose(bool calledFromDispose)
        {
            if (calledFromDispose)
            {
                try
                {
                    DisposeB();
                }
                finally
                {
                    // Placed in finally so the base class still cleans up even if the hook throws.
                    base.Dispose(calledFromDispose);
                }
            }
            else
            {
                try
                {
                    DisposeU();
                }
                finally
                {
                    base.Dispose(calledFromDispose);
                }
            }
        }

        public sealed override void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer need not run again.
            GC.SuppressFinalize(this);
        }
    } // end class
} // end namespace
