/*
 * Repeats the camera info dispose sequence for an interface info object. Disposing with true runs
 * the managed hook, and false runs the native hook. Each path then hands the same flag to the base
 * class. The public Dispose runs the managed path and then stops the finalizer. An eight-byte
 * interop struct of the same shape is declared here as well.
 */
namespace InterfaceInfoInterop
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
    /// Holds a single long, so its managed size matches the explicit 8-byte size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass]
    internal struct AutoTlReleaser
    {
        // Fields
        private long value;
    }
}
namespace Basler.Pylon
{
    using global::InterfaceInfoInterop;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Runtime.ExceptionServices;
    using global::System.Runtime.InteropServices;

    internal class CInterfaceInfoImpl : InfoImpl, IInterfaceInfo, IDisposable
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
            // Chooses the managed hook for an explicit dispose and the native hook for the
            // finalizer-driven call.
            if (disposing)
            {
                try
                {
                    this.DisposeManaged();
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
                    this.FinalizeNative();
                }
                finally
                {
                    // The finally makes base.Dispose(false) run even when FinalizeNative throws.
                    base.Dispose(false);
                }
            }
        }

        public sealed override void Dispose()
        {
            // Sealed, so subclasses extend cleanup only through Dispose(bool). If this call
            // throws, GC.SuppressFinalize is never reached.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
