/*
 * Adds the dispose pattern to a camera info object whose ICameraInfo members come from InfoImpl:
 * the public Dispose runs the disposing path and then stops finalization, and each path releases
 * this class's own resources before handing off to InfoImpl.
 */
using System;

namespace Basler.Pylon
{
    /// <summary>
    /// Implements ICameraInfo by inheriting from InfoImpl.
    /// </summary>
    ///
    internal class CCameraInfoImpl : InfoImpl, ICameraInfo, IDisposable
    {
        // ICameraInfo interface
        // Implementation is inherited from InfoImpl.

        private void ReleaseManaged()
        {
        }

        private void ReleaseUnmanaged()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseManaged();
                }
                finally
                {
                    // Placed in finally so InfoImpl still cleans up even if the release step
                    // throws.
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    ReleaseUnmanaged();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
