using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon
{
    internal class ImageAdapter : IDisposable
    {
        private readonly ScopedBufferFixation _fixation;

        /// <summary>
        /// Attach the native image to the managed image.
        /// </summary>
        /// <remarks>
        /// _pylonImage points into image buffer. We must make sure, this
        /// buffer stays at a fixed place in memory during buffer processing in
        /// native dll. This is accomplished by using GCHandle.
        /// </remarks>
        public PylonImage _pylonImage;

        /// <summary>
        /// A null or invalid image leaves _pylonImage unattached and _fixation null.
        /// </summary>
        public ImageAdapter(IImage image, string exceptionSrc, string argName)
        {
            _fixation = null;
            _pylonImage = new PylonImage();
            if (image != null && image.IsValid)
            {
                // The fixation must exist before AttachUserBuffer, which takes its pointer. It is
                // kept in a field so it lives as long as the adapter.
                _fixation = new ScopedBufferFixation(image, exceptionSrc, argName);
                _pylonImage.AttachUserBuffer(
                    _fixation.PointerToBuffer,
                    (uint)_fixation.BufferSize,
                    image.PixelTypeValue,
                    (uint)image.Width,
                    (uint)image.Height,
                    (uint) image.PaddingX,
                    image.Orientation
                  );
            }
        }

        /// <summary>
        /// Releases the native image, then unpins the buffer.
        /// </summary>
        public void Dispose()
        {
            _pylonImage.Dispose();
            _fixation?.Dispose();
        }
    }
}
