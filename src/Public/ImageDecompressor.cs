namespace Basler.Pylon
{
    /// <summary>
    /// Decompresses the images a camera sends with ImageCompressionMode On, using the compression
    /// descriptor the camera gives.
    /// </summary>
    public class ImageDecompressor : IDisposable
    {
        private readonly Internals.Native.ImageDecompressor _wrapped;

        /// <summary>
        /// A decompressor for the descriptor from <see cref="GetCompressionDescriptor"/>.
        /// </summary>
        public unsafe ImageDecompressor(byte[] compressionDescriptor)
        {
            fixed (byte* descriptor = compressionDescriptor)
            {
                _wrapped = new Internals.Native.ImageDecompressor((IntPtr)descriptor, (ulong)compressionDescriptor.Length);
            }
        }

        /// <summary>
        /// The compression descriptor of an open camera.
        /// </summary>
        public static unsafe byte[] GetCompressionDescriptor(Camera camera)
        {
            ulong size = 0;
            Internals.Native.ImageDecompressor.GetCompressionDescriptor(IntPtr.Zero, ref size, camera.DeviceNodeMap);
            var descriptor = new byte[size];
            fixed (byte* buffer = descriptor)
            {
                Internals.Native.ImageDecompressor.GetCompressionDescriptor((IntPtr)buffer, ref size, camera.DeviceNodeMap);
            }
            return descriptor;
        }

        /// <summary>
        /// False when the grab result holds no compressed image.
        /// </summary>
        public static bool GetCompressionInfo(out CompressionInfo compressionInfo, IGrabResult grabResult)
        {
            compressionInfo = default;
            return Internals.Native.ImageDecompressor.GetCompressionInfo(ref compressionInfo, grabResult.PixelDataPointer, (ulong)grabResult.GetPayloadSize());
        }

        /// <summary>
        /// The buffer size a decompressed image of an open camera's current settings needs.
        /// </summary>
        public static long GetImageSizeForDecompression(Camera camera)
        {
            return (long)Internals.Native.ImageDecompressor.GetImageSizeForDecompression(camera.DeviceNodeMap);
        }

        /// <summary>
        /// Decompresses the image of grabResult into outputBuffer.
        /// </summary>
        public unsafe CompressionInfo DecompressImage(byte[] outputBuffer, IGrabResult grabResult)
        {
            var compressionInfo = default(CompressionInfo);
            ulong size = (ulong)outputBuffer.Length;
            fixed (byte* buffer = outputBuffer)
            {
                _wrapped.DecompressImage((IntPtr)buffer, ref compressionInfo, ref size, grabResult.PixelDataPointer, (ulong)grabResult.GetPayloadSize());
            }
            return compressionInfo;
        }

        public void Dispose()
        {
            _wrapped.Dispose();
        }
    }
}
