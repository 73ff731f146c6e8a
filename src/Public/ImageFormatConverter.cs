using Basler.Pylon.Internals;

namespace Basler.Pylon
{
    /// <summary>
    /// Converts images to the output pixel format. The output has no padding and is top-down.
    /// </summary>
    public class ImageFormatConverter : IDisposable
    {
        private readonly Internals.Native.ImageFormatConverter _wrapped = new Internals.Native.ImageFormatConverter();

        /// <summary>The pixel format images are converted to; an unsupported one is refused.</summary>
        public PixelType OutputPixelFormat
        {
            get { return _wrapped.OutputPixelFormat; }
            set { _wrapped.OutputPixelFormat = value; }
        }

        /// <summary>True if images of this pixel format can be converted.</summary>
        public static bool IsSupportedInputFormat(PixelType pixelType)
        {
            return Internals.Native.ImageFormatConverter.IsSupportedInputFormat(pixelType);
        }

        /// <summary>True if images can be converted to this pixel format.</summary>
        public static bool IsSupportedOutputFormat(PixelType pixelType)
        {
            return Internals.Native.ImageFormatConverter.IsSupportedOutputFormat(pixelType);
        }

        /// <summary>Bytes the conversion of the image needs.</summary>
        public long GetBufferSizeForConversion(IImage image)
        {
            return (long)_wrapped.GetBufferSizeForConversion(image.PixelTypeValue, (uint)image.Width, (uint)image.Height);
        }

        /// <summary>Converts the image into the caller's buffer, an array of a value type.</summary>
        public void Convert(Array buffer, IImage image)
        {
            using var source = new ScopedBufferFixation(image, nameof(ImageFormatConverter), nameof(image));
            using var destination = new ScopedBufferFixation(buffer, nameof(ImageFormatConverter), nameof(buffer));
            _wrapped.Convert(destination.PointerToBuffer, (ulong)destination.BufferSize, source.PointerToBuffer, (ulong)source.BufferSize,
                image.PixelTypeValue, (uint)image.Width, (uint)image.Height, (ulong)image.PaddingX, image.Orientation);
        }

        /// <summary>Converts the image into a new image.</summary>
        public IImage Convert(IImage image)
        {
            var result = new ImageBuffer();
            result.Reset(OutputPixelFormat, image.Width, image.Height);
            Convert((Array)result.PixelData, image);
            return result;
        }

        /// <summary>Frees the native converter.</summary>
        public void Dispose()
        {
            _wrapped.Dispose();
        }
    }
}
