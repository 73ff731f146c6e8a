using System.Runtime.Versioning;
using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon
{
    /// <summary>
    /// Writes images to an AVI file.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class AviWriter : IDisposable
    {
        private readonly Internals.Native.AviWriter _wrapped = new Internals.Native.AviWriter();

        /// <summary>Creates the file; images added later must have this size.</summary>
        public void Open(string fileName, double framesPerSecondPlayback, PixelType pixelType, int width, int height,
            ImageOrientation orientation = ImageOrientation.BottomUp, AviCompressionOptions? compressionOptions = null)
        {
            _wrapped.Open(fileName, framesPerSecondPlayback, pixelType, (uint)width, (uint)height, orientation, compressionOptions);
        }

        /// <summary>Adds an image, converted to the file's pixel format where needed.</summary>
        public void Add(IImage image)
        {
            ImageBuffer.OnNative(image, nameof(AviWriter), native => _wrapped.Add(native));
        }

        /// <summary>Adds the image held in buffer, an array of a value type.</summary>
        public void Add(Array buffer, PixelType pixelType, int width, int height, int paddingX, ImageOrientation orientation)
        {
            using var fixation = new ScopedBufferFixation(buffer, nameof(AviWriter), nameof(buffer));
            _wrapped.Add(fixation.PointerToBuffer, (ulong)fixation.BufferSize, pixelType, (uint)width, (uint)height, (ulong)paddingX, orientation);
        }

        /// <summary>True if the image is stored as it is, without conversion.</summary>
        public bool CanAddWithoutConversion(IImage image)
        {
            return ImageBuffer.OnNative(image, nameof(AviWriter), native => _wrapped.CanAddWithoutConversion(native));
        }

        /// <summary>Images added since Open.</summary>
        public long GetCountOfAddedImages()
        {
            return (long)_wrapped.GetCountOfAddedImages();
        }

        /// <summary>Image data bytes written to the file since Open.</summary>
        public long GetImageDataBytesWritten()
        {
            return (long)_wrapped.GetImageDataBytesWritten();
        }

        /// <summary>Finishes the file.</summary>
        public void Close()
        {
            _wrapped.Close();
        }

        /// <summary>Frees the native writer; an open file is finished.</summary>
        public void Dispose()
        {
            _wrapped.Dispose();
        }
    }
}
