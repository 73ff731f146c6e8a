using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon
{
    internal class NativeBufferFactory : BufferFactory
    {
        private IBufferFactory _bufferFactory;
        private readonly BufferReleaser _bufferReleaser;
        /// <summary>
        /// The static dictionary keeps every factory reachable until DestroyBufferFactory removes
        /// it, so it cannot be collected while native code may still call it. The byte value is
        /// unused; the dictionary serves as a concurrent set.
        /// </summary>
        private static ConcurrentDictionary<NativeBufferFactory, byte> _factoriesList = new ConcurrentDictionary<NativeBufferFactory, byte>();

        public NativeBufferFactory(IBufferFactory bufferFactory, BufferReleaser bufferReleaser)
        {
            _bufferReleaser = bufferReleaser;
            _bufferFactory = bufferFactory;
            _factoriesList.TryAdd(this, 0);
        }

        /// <summary>
        /// On success, bufferContext is a Normal GCHandle to the NativeBufferContext, which
        /// BufferReleaser.DoFree later frees. When a user factory returns a null object or a zero
        /// pointer, both outputs are zero and no handle is allocated.
        /// </summary>
        public override void AllocateBuffer(ulong bufferSize, out IntPtr createdBuffer, out IntPtr bufferContext)
        {
            var context = new NativeBufferContext();
            if (_bufferFactory == null)
            {
                // Use the GCHandle from a pinned byte array

                // This first allocation will not pin the new object as GC managed.
                // It will only allocate, but the GC may move this object to other
                // memory with compacting.
                // We use a pinned GCHandle here to avoid that. To use a plain array
                // for allocation may be less efficient, but it's ok this way.
                try
                {
                    var userPinnedObject = new byte[bufferSize];
                    context.CreatedPinnedObject = userPinnedObject;
                    // This pinned handle is freed in BufferReleaser.DoFree on the path where
                    // BufferFactory is null.
                    context.BufferHandle = GCHandle.Alloc(userPinnedObject, GCHandleType.Pinned);
                    context.CreatedPinnedBuffer = context.BufferHandle.AddrOfPinnedObject();
                    createdBuffer = context.CreatedPinnedBuffer;
                    bufferContext = (IntPtr)context.BufferHandle;
                }
                catch
                {
                    // A transport layer requesting not enough buffer memory shouldn't be a horrible crash.
                    // It would be better if the client application is
                    // nicely notified via exception. 
                    throw new OutOfMemoryException("Could not allocate buffer in managed buffer factory.");
                }
            }
            else
            {
                // Use a Pylon.IBufferFactory from the user application
                object userPinnedObject = null;
                IntPtr pinnedBuffer = IntPtr.Zero;
                object bufferUserData = null;
                try
                {
                    _bufferFactory.AllocateBuffer((long)bufferSize, out userPinnedObject, out pinnedBuffer, out bufferUserData);
                }
                catch
                {
                    // A transport layer requesting not enough buffer memory shouldn't be a horrible crash.
                    // It would be better if the client application is
                    // nicely notified via exception. 
                    throw new OutOfMemoryException("Could not allocate buffer in managed buffer factory.");
                }

                // No context handle is created here, so DoFree receives zero for this buffer and
                // does nothing.
                if (userPinnedObject == null || IntPtr.Zero == pinnedBuffer)
                {
                    createdBuffer = IntPtr.Zero;
                    bufferContext = IntPtr.Zero;
                    return;
                }

                createdBuffer = pinnedBuffer;
                // A non-null BufferFactory tells DoFree to return the buffer to the user factory
                // rather than unpin it.
                context.BufferFactory = _bufferFactory;
                context.CreatedPinnedObject = userPinnedObject;
                context.CreatedPinnedBuffer = pinnedBuffer;
                context.BufferUserData = bufferUserData;
            }

            // We put the manager object into our bufferContext and pass it back
            // to the native layer. When we get the buffer back from the
            // native layer to destroy it, we pass this information back. 
            bufferContext = (IntPtr)GCHandle.Alloc(context, GCHandleType.Normal);
        }

        public override void FreeBuffer(IntPtr createdBuffer, IntPtr bufferContext)
        {
            // createdBuffer is not needed; the context alone identifies the buffer and the path
            // that frees it.
            _bufferReleaser.DoFree(bufferContext);
        }

        public override void DestroyBufferFactory()
        {
            // Drops the static reference taken in the constructor, so the factory can be collected
            // after Dispose.
            _factoriesList.TryRemove(this, out var _);
            Dispose();
        }
    }
}
