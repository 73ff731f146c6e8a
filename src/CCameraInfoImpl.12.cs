/*
 * Implements the dispose pattern for this camera info type. The public Dispose takes the managed
 * path and then suppresses finalization, and each path runs its own cleanup hook before the base
 * class's cleanup.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Basler.Pylon {
    internal class CCameraInfoImpl : InfoImpl, ICameraInfo, IDisposable {
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                try {
                    DisposeManaged();
                } finally {
                    base.Dispose(true);
                }
            } else {
                try {
                    DisposeUnmanaged();
                } finally {
                    base.Dispose(false);
                }
            }
        }

        public sealed override void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void DisposeManaged() {
        }

        void DisposeUnmanaged() {
        }
    }
}
