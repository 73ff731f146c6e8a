/*
 * Declares two opaque 8-byte value types in separate namespaces, plus two disposable info classes
 * that share one disposal shape. The public Dispose() calls the protected Dispose(true) and then
 * suppresses finalization. The protected overload runs the release hook matching its flag, then
 * always reaches base.Dispose with that same flag through a finally block.
 */
namespace CameraInfoInterop {
    using System;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;

    /// <summary>
    /// The explicit Size pins the struct at 8 bytes, the width of its single long field, so it
    /// occupies one opaque 8-byte slot.
    /// </summary>
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct AutoTlReleaser
    {
        private long nativeData;
    }
}

namespace InterfaceInfoInterop {
    using System;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;

    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct AutoTlReleaser
    {
        private long nativeData;
    }
}

namespace Basler.Pylon {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;

    internal class CCameraInfoImpl : InfoImpl, ICameraInfo, IDisposable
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
            // True selects the managed-release path, which is what Dispose() passes; false selects
            // the unmanaged-release path.
            if (disposing)
            {
                try
                {
                    this.ReleaseManaged();
                }
                finally
                {
                    // Because this is in finally, base cleanup still runs if ReleaseManaged
                    // throws, and the exception then propagates after it.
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

        public sealed override void Dispose()
        {
            this.Dispose(true);
            // Called only after Dispose(true) returns; if that call throws, finalization is not
            // suppressed.
            GC.SuppressFinalize(this);
        }
    }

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
            // Same two-path shape as CCameraInfoImpl: each branch pairs one release hook with
            // base.Dispose under the same flag.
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
                    base.Dispose(false);
                }
            }
        }

        public sealed override void Dispose()
        {
            // Runs full disposal first, so suppression follows only a completed dispose.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
