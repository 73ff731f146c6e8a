using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    /// <summary>
    /// A managed image: its pixel data in a byte array (PixelData), laid out as
    /// Global.ComputeBufferSize describes. The output of conversions and loads.
    /// </summary>
    internal class ImageBuffer : IReusableImage
    {
        private byte[] _buffer = Array.Empty<byte>();

        public bool IsValid => PixelTypeValue != PixelType.Undefined;
        public PixelType PixelTypeValue { get; private set; } = PixelType.Undefined;
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int PaddingX { get; private set; }
        public ImageOrientation Orientation { get; private set; }
        /// <summary>Zero: the data is a managed array, pinned by whoever hands it to native code.</summary>
        public IntPtr PixelDataPointer => IntPtr.Zero;
        public object PixelData => _buffer;

        public bool IsSupportedPixelType(PixelType pixelType) => pixelType != PixelType.Undefined;
        public bool IsAdditionalPaddingSupported() => true;
        public void Reset(PixelType pixelType, int width, int height) => Reset(pixelType, width, height, 0, ImageOrientation.TopDown);
        public void Reset(PixelType pixelType, int width, int height, ImageOrientation orientation) => Reset(pixelType, width, height, 0, orientation);
        public void Reset(PixelType pixelType, int width, int height, int paddingX) => Reset(pixelType, width, height, paddingX, ImageOrientation.TopDown);

        /// <summary>
        /// Keeps the array when the size stays the same, so an image can be reused without allocation.
        /// </summary>
        public void Reset(PixelType pixelType, int width, int height, int paddingX, ImageOrientation orientation)
        {
            if (!IsSupportedPixelType(pixelType))
                throw new ArgumentOutOfRangeException(nameof(pixelType));
            var size = (long)Global.ComputeBufferSize(pixelType, (uint)width, (uint)height, paddingX);
            if (_buffer.LongLength != size)
                _buffer = new byte[size];
            (PixelTypeValue, Width, Height, PaddingX, Orientation) = (pixelType, width, height, paddingX, orientation);
        }

        /// <summary>
        /// Runs use with image laid over a native image through ImageAdapter (an invalid or null image
        /// leaves it empty); the image's buffer stays pinned until use returns.
        /// </summary>
        public static T OnNative<T>(IImage image, string exceptionSource, Func<PylonImage, T> use)
        {
            using var adapter = new ImageAdapter(image, exceptionSource, nameof(image));
            return use(adapter._pylonImage);
        }

        public static void OnNative(IImage image, string exceptionSource, Action<PylonImage> use)
        {
            OnNative(image, exceptionSource, native => { use(native); return 0; });
        }
    }
}
