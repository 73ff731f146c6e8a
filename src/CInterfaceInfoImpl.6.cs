/*
 * Gives an interface info object, whose IInterfaceInfo members are inherited from InfoImpl, the
 * dispose pattern: Dispose(true) frees managed state, Dispose(false) frees unmanaged state, and
 * both paths end by passing the same flag to InfoImpl.
 */
using System;

namespace Basler.Pylon
{
    /// <summary>
    /// Implements IInterfaceInfo by inheriting from InfoImpl.
    /// </summary>
    ///
    internal class CInterfaceInfoImpl : InfoImpl, IInterfaceInfo, IDisposable
    {
        // IInterfaceInfo interface.
        // Implementation inherited from InfoImpl.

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
                    // The base call sits in finally, so InfoImpl disposes itself even when
                    // releasing this object's unmanaged resources fails.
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
