using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
    /// <summary>
    /// Base class for user code that supplies image buffers to the native side. A subclass
    /// implements allocation, release and factory teardown, and Wrapper routes the native calls to
    /// it.
    /// </summary>
    internal abstract class BufferFactory : CallableObject, IDisposable
    {
        public abstract void AllocateBuffer(ulong bufferSize, out IntPtr createdBuffer, out IntPtr bufferContext);
        public abstract void FreeBuffer(IntPtr createdBuffer, IntPtr bufferContext);
        public abstract void DestroyBufferFactory();
        
        protected BufferFactory()
        {

        }

        // Wrapper class for native events.
        internal class Wrapper : CallableObject.Wrapper<BufferFactory, Wrapper.EventHandlerDelegates>, IDisposable
        {

            // Use the native free function.
            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern void IBufferFactory__Free(IntPtr self);

            // Constructor.
            public Wrapper(BufferFactory handler)
            : base(handler)
            {

            }

            // Event dispatcher.
            public void AllocateBuffer(ulong bufferSize, out IntPtr createdBuffer, out IntPtr bufferContext, ref IntPtr exception)
            {
                // The exception slot is cleared first so that a normal return reports no error.
                // Only the catch block sets it. This method does not go through Propagate, because
                // a lambda cannot capture out parameters.
                exception = IntPtr.Zero;
                try
                {
                    Handler.AllocateBuffer(bufferSize, out createdBuffer, out bufferContext);
                }
                catch (Exception e)
                {
                    // Set the output parameters to null pointers, as the buffer could not have been created.
                    createdBuffer = IntPtr.Zero;
                    // C# requires both out parameters to be assigned on every path. Zero also
                    // tells the native side that no buffer or context exists.
                    bufferContext = IntPtr.Zero;

                    // Store exception details as a native pylon EXCEPTION_DETAILS structure.
                    exception = ExceptionDetailsPointerBuilder.Build(e);
                }
            }

            public void FreeBuffer(IntPtr createdBuffer, IntPtr bufferContext, ref IntPtr exception)
            {
                Propagate(w => w.FreeBuffer(createdBuffer, bufferContext), ref exception);
            }

            public void DestroyBufferFactory(ref IntPtr exception)
            {
                Propagate(w => w.DestroyBufferFactory(), ref exception);
            }

            // Event wrapping.
            protected override EventHandlerDelegates BuildDelegates()
            {
                return new EventHandlerDelegates
                {
                    AllocateBuffer = AllocateBuffer,
                    FreeBuffer = FreeBuffer,
                    DestroyBufferFactory = DestroyBufferFactory,

                    DestroyExceptionDetails = ExceptionDetailsPointerBuilder.DestroyExceptionDetails,
                };
            }

            // Free the native object.
            private protected override void FreeNativeObject()
            {
                // The native wrapper is released through its own free function.
                IBufferFactory__Free(NativeObject);
                // The handle is cleared so it no longer refers to the released native object.
                NativeObject = IntPtr.Zero;
            }

            // Structure that defines delegates and is laid out sequentially in memory to be compatible
            //  with the native DLLs.
            [StructLayout(LayoutKind.Sequential)]
            internal class EventHandlerDelegates
            {
                // We need delegate variables in addition to their type definitions
                // for retaining references for the complete lifetime of the events.

                internal delegate void AllocateBufferPtr(ulong bufferSize, out IntPtr createdBuffer, out IntPtr bufferContext, ref IntPtr exception);
                /// <summary>
                /// Fields are read in declaration order by the native side because of the
                /// sequential layout. Reordering, inserting or removing a field shifts every later
                /// slot.
                /// </summary>
                public AllocateBufferPtr AllocateBuffer;

                internal delegate void FreeBufferPtr(IntPtr createdBuffer, IntPtr bufferContext, ref IntPtr exception);
                public FreeBufferPtr FreeBuffer;

                internal delegate void FPtr(ref IntPtr exception);
                public FPtr DestroyBufferFactory;

                // We must still keep a reference to the utils pointer builder or it can be unloaded.
                public ExceptionDetailsPointerBuilder.DestroyExceptionDetailsDelegate DestroyExceptionDetails;
            }

        }

    }
}
