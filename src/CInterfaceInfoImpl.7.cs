/*
 * Gives the frame-grabber information type the same dispose sequence as the camera type. Local
 * cleanup always runs first, and the matching base Dispose call always follows it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace Basler.Pylon
{
    internal class 
        //
        // This type is responsible for getting information related to frame grabbers.
        //
    CInterfaceInfoImpl 
        : InfoImpl, IInterfaceInfo, IDisposable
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
            if (A_0) {
                try {
                 UnCtor();
                } finally {
                    base.Dispose(true);
                }
            }
            else {
                // The false branch pairs UnDtor with base.Dispose(false), so it never runs the
                // UnCtor step.
                try  {
                    UnDtor();
                } finally {
                     base.Dispose(false);
                }
            }
      
        }
        public sealed override void  Dispose() 
        {
            // Sealed, so subclasses change disposal only through the protected overload.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
