/*
 * Disposes an info object that implements ICameraInfo along two paths: explicit disposal runs the
 * destructor hook, and the finalizer path runs the finalizer hook. Each path then hands off to the
 * base class cleanup.
 */
using System;

namespace Basler.Pylon
{
    class CCameraInfoImpl : InfoImpl, ICameraInfo, IDisposable
    {
        private void Native_DestructorImpl()
        {
        }

        private void Native_FinalizerImpl()
        {
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool A_0)
        {
            if (A_0)
            {
                // The finally block makes the base cleanup run even if the hook throws.
                try
                {
                    Native_DestructorImpl();
                }
                finally
                {
                    base.Dispose(A_0);
                }
            }
            else
            {
                try
                {
                    Native_FinalizerImpl();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        // Call this to dispose the object properly.
        public sealed override void Dispose()
        {
            Dispose(true);
            // Suppressing finalization afterwards stops a second, finalizer-driven pass.
            System.GC.SuppressFinalize((object)this);
        }
    }
}
