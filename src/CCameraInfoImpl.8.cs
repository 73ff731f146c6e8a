/*
 * Adds the standard two-path dispose pattern to InfoImpl for camera information. A true argument
 * runs UnCtor and then base.Dispose(true), and a false argument runs UnDtor and then
 * base.Dispose(false).
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace Basler.Pylon
{
    internal class
        //
        // This type responsible for getting information that related to devices (cameras).
        //
    CCameraInfoImpl
        : InfoImpl , ICameraInfo, IDisposable
    {
        private void UnCtor()
        {
        }

        private void UnDtor()
        {
        }

        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose( [MarshalAs(UnmanagedType.U1)]  bool A_0)
        {
            // The finally block makes the base class clean up even if the local step throws.
            if (A_0) {
                try {
                     UnCtor();
                } finally {
                        base.Dispose(true);
                    }
            }
            else {
                try {
                 UnDtor();
                } finally {
                        base.Dispose(false);
                }
            }
        }
       
        public sealed override void Dispose()
        {
            Dispose(true);
            // Full disposal is done at this point, so finalization is suppressed to keep the false
            // path from running again later.
            GC.SuppressFinalize(this);
        }
    }
}
