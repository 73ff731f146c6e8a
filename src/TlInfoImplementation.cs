/*
 * Gives an info object that implements IInterfaceInfo the same split disposal: a true flag goes
 * through the destructor hook, false goes through the finalizer hook, and both end in the base
 * Dispose.
 */
using System;

namespace Basler.Pylon
{
    class CInterfaceInfoImpl : InfoImpl, IInterfaceInfo, IDisposable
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
                // The try/finally makes sure base.Dispose(false) is reached even when the
                // finalizer hook throws.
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
            // Runs the true path before telling the collector to skip the finalizer.
            Dispose(true);
            System.GC.SuppressFinalize((object)this);
        }
    }
}
