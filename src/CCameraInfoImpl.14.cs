/*
 * Implements the dispose pattern for a camera info object, sending explicit and finalizer-driven
 * cleanup to separate release steps before the base class disposes.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Basler.Pylon
{
    internal class CCameraInfoImpl : InfoImpl, ICameraInfo, IDisposable
    {
        // Clean up managed objects
        void ReleaseManagedResources()
        {
        }

        // clean up unmanaged objects
        void ReleaseUnmanagedResources()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(
            [MarshalAs(UnmanagedType.U1)]Boolean isDisposing)
        {
            // True comes from an explicit Dispose call; false comes from finalization, where only
            // unmanaged state should be released.
            if (isDisposing)
            {
                try
                {
                    ReleaseManagedResources();
                }
                finally
                {
                    // The finally block makes base disposal still run if the release step throws.
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    ReleaseUnmanagedResources();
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
            // Cleanup has already run here, so the finalizer should not repeat it with false.
            GC.SuppressFinalize(this);
        }
    }
}
