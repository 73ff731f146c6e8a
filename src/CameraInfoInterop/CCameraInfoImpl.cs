/*
 * Gives a camera info object the two-path dispose sequence. The public Dispose runs the managed
 * path and then cancels finalization. A call with false runs the native path instead. Both paths
 * end in the base class cleanup. An eight-byte interop struct is also declared.
 */
namespace CameraInfoInterop
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Reflection;
    using global::System.Runtime.CompilerServices;
    using global::System.Runtime.ExceptionServices;
    using global::System.Runtime.InteropServices;
    using global::System.Security;
    using global::Basler.Pylon;

    /// <summary>
    /// Sequential layout with an explicit size of 8 keeps the struct exactly as wide as its one
    /// long field.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct AutoTlReleaser
    {
        // Fields
        private long value;
    }
}
namespace Basler.Pylon
{
    using global::CameraInfoInterop;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Runtime.ExceptionServices;
    using global::System.Runtime.InteropServices;

    internal class CCameraInfoImpl : InfoImpl, ICameraInfo, IDisposable
    {
        // Methods
        private void DisposeManaged()
        {
        }

        private void FinalizeNative()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // True comes from the public Dispose below; false is the finalization path. Each
            // branch calls its own hook, then passes the same flag to the base.
            if (disposing)
            {
                try
                {
                    this.DisposeManaged();
                }
                finally
                {
                    // Placed in finally so base cleanup still runs if DisposeManaged throws.
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    this.FinalizeNative();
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
            // If Dispose(true) throws, this call is skipped and the finalizer path may still run
            // later.
            GC.SuppressFinalize(this);
        }
    }
}
