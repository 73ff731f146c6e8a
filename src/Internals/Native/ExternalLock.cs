using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
    /// <summary>
    /// Base class for user code that provides the lock used by the native side. Wrapper turns the
    /// native Lock and Unlock calls into calls on the subclass.
    /// </summary>
    internal abstract class ExternalLock : CallableObject, IDisposable
    {
        public abstract void Lock();
        public abstract void Unlock();
        
        protected ExternalLock()
        {

        }

        // Wrapper class for native events.
        internal class Wrapper : CallableObject.Wrapper<ExternalLock, Wrapper.EventHandlerDelegates>, IDisposable
        {

            // Use the native free function.
            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern void IExternalLock__Free(IntPtr self);

            // Constructor.
            public Wrapper(ExternalLock handler)
            : base(handler)
            {

            }

            // Event dispatcher.
            public void Lock(ref IntPtr exception)
            {
                // Lock and Unlock share the delegate type FPtr, because each takes only the
                // exception slot.
                Propagate(w => w.Lock(), ref exception);
            }

            public void Unlock(ref IntPtr exception)
            {
                Propagate(w => w.Unlock(), ref exception);
            }

            // Event wrapping.
            protected override EventHandlerDelegates BuildDelegates()
            {
                return new EventHandlerDelegates
                {
                    Lock = Lock,
                    Unlock = Unlock,

                    DestroyExceptionDetails = ExceptionDetailsPointerBuilder.DestroyExceptionDetails,
                };
            }

            // Free the native object.
            private protected override void FreeNativeObject()
            {
                // The native wrapper is released, then the handle is cleared so it no longer
                // refers to the released object.
                IExternalLock__Free(NativeObject);
                NativeObject = IntPtr.Zero;
            }

            // Structure that defines delegates and is laid out sequentially in memory to be compatible
            //  with the native DLLs.
            [StructLayout(LayoutKind.Sequential)]
            internal class EventHandlerDelegates
            {
                // We need delegate variables in addition to their type definitions
                // for retaining references for the complete lifetime of the events.

                internal delegate void FPtr(ref IntPtr exception);
                /// <summary>
                /// Lock must stay before Unlock, followed by DestroyExceptionDetails. The native
                /// side reads these slots in this sequential order.
                /// </summary>
                public FPtr Lock;
                public FPtr Unlock;

                // We must still keep a reference to the utils pointer builder or it can be unloaded.
                public ExceptionDetailsPointerBuilder.DestroyExceptionDetailsDelegate DestroyExceptionDetails;
            }

        }

    }
}
