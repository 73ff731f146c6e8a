using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Logging;

namespace Basler.Pylon.Internals
{
    internal class BufferReleaser
    {
        /// <summary>
        /// A zero context comes from a user factory allocation that failed, and it is ignored.
        /// </summary>
        public void DoFree(IntPtr bufferContext)
        {
            if (bufferContext != IntPtr.Zero)
            {
                var handle = GCHandle.FromIntPtr(bufferContext);
                // The context must have come from AllocateBuffer; any other target fails this
                // cast.
                var context = (NativeBufferContext)handle.Target;

                // Did we directly use the GCHandle for internal buffers?
                if (context.BufferFactory == null)
                {
                    // Free the object we manually allocated the pinned object in AllocateBuffer()
                    if (context.BufferHandle.IsAllocated) { context.BufferHandle.Free(); }
                }
                else
                {
                    // Call user code to free Buffer.
                    context.BufferFactory.FreeBuffer(context.CreatedPinnedObject, context.CreatedPinnedBuffer, context.BufferUserData);
                }
                // The outer handle is freed last. After this, the same bufferContext must not be
                // passed again.
                handle.Free();
            }
        }
    }
}
