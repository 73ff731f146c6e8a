using System.Runtime.InteropServices;

namespace Basler.Pylon.Internals
{
    /// <summary>
    /// What a buffer handed to native code was made of, kept behind the buffer's context handle
    /// until the buffer is freed.
    /// </summary>
    internal class NativeBufferContext
    {
        public object CreatedPinnedObject { get; set; }

        /// <summary>
        /// A field, so that Free() on it changes the stored handle.
        /// </summary>
        public GCHandle BufferHandle;

        public IntPtr CreatedPinnedBuffer { get; set; }

        public IBufferFactory BufferFactory { get; set; }

        public object BufferUserData { get; set; }
    }
}
