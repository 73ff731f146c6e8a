using System;

namespace Basler.Pylon {
    /// <summary>
    /// Defines extensions to the IImage interface to allow images to be recycled.
    /// </summary>
    internal interface IReusableImage : IImage {
        /// <summary>
        /// Checks if the specified pixel type is supported.
        /// </summary>
        /// <param name="pixelType">The pixel type to check.</param>
        /// <returns>True if the specified pixel type is supported, false otherwise.</returns>
        public bool IsSupportedPixelType(PixelType pixelType);

        /// <summary>
        /// Checks if the additional padding is supported.
        /// </summary>
        /// <returns>True if the additional padding is supported, false otherwise.</returns>
        public bool IsAdditionalPaddingSupported();

        /// <summary>
        /// Resets the image with the specified pixel type, width, and height.
        /// </summary>
        /// <param name="pixelType">The pixel type.</param>
        /// <param name="width">The image width.</param>
        /// <param name="height">The image height.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the specified pixel type is not supported.</exception>
        public void Reset(PixelType pixelType, int width, int height);

        /// <summary>
        /// Resets the image with the specified pixel type, width, height, and orientation.
        /// </summary>
        /// <param name="pixelType">The pixel type.</param>
        /// <param name="width">The image width.</param>
        /// <param name="height">The image height.</param>
        /// <param name="orientation">The image orientation.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the specified pixel type is not supported.</exception>
        public void Reset(PixelType pixelType, int width, int height, ImageOrientation orientation);

        /// <summary>
        /// Resets the image with the specified pixel type, unpadded size, and padding size.
        /// </summary>
        /// <param name="pixelType">The pixel type.</param>
        /// <param name="width">The unpadded width.</param>
        /// <param name="height">The unpadded height.</param>
        /// <param name="paddingX">The padding size in x direction in bytes.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the specified pixel type is not supported.</exception>
        /// <exception cref="InvalidOperationException">Thrown if additional padding is not supported.</exception>
        public void Reset(PixelType pixelType, int width, int height, int paddingX);

        /// <summary>
        /// Resets the image with the specified pixel type, unpadded size, padding size, and orientation.
        /// </summary>
        /// <param name="pixelType">The pixel type.</param>
        /// <param name="width">The unpadded width.</param>
        /// <param name="height">The unpadded height.</param>
        /// <param name="paddingX">The padding size in x direction in bytes.</param>
        /// <param name="orientation">The orientation.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the specified pixel type is not supported.</exception>
        /// <exception cref="InvalidOperationException">Thrown if additional padding is not supported.</exception>
        public void Reset(PixelType pixelType, int width, int height, int paddingX, ImageOrientation orientation);
    }
}
