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
                var fileHandle = (NativeBufferContext)handle.Target;

                // Did we directly use the GCHandle for internal buffers?
                if (fileHandle.BufferFactory == null)
                {
                    // Free the object we manually allocated the pinned object in AllocateBuffer()
                    if (fileHandle.BufferHandle.IsAllocated) { fileHandle.BufferHandle.Free(); }
                }
                else
                {
                    // Call user code to free Buffer.
                    fileHandle.BufferFactory.FreeBuffer(fileHandle.CreatedPinnedObject, fileHandle.CreatedPinnedBuffer, fileHandle.BufferUserData);
                }
                // The outer handle is freed last. After this, the same bufferContext must not be
                // passed again.
                handle.Free();
            }
        }
    }
}
