/*
 * Interface info objects follow the same dispose pattern: the public Dispose goes down the managed
 * branch and suppresses finalization, and the protected overload runs one release step before
 * handing its flag on to InfoImpl.
 */
namespace Basler.Pylon
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal class CInterfaceInfoImpl : InfoImpl, IInterfaceInfo, IDisposable
    {
        private void ReleaseManaged()
        {
        }

        private void ReleaseUnmanaged()
        {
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
                    // Base disposal sits in finally so it still runs if ReleaseUnmanaged throws.
                    base.Dispose(false);
                }
            }
        }

        public sealed override void Dispose()
        {
            this.Dispose(true);
            // SuppressFinalize comes after Dispose(true), so a completed dispose is not followed
            // by finalization.
            GC.SuppressFinalize(this);
        }
    }
}
