using System.Runtime.InteropServices;
using Basler.Pylon.Internals;

namespace Basler.Pylon
{
    /// <summary>
    /// Saves images to files and loads them.
    /// </summary>
    public static class ImagePersistence
    {
        /// <summary>Saves the image in the file format; quality (0-100) applies to formats that use it.</summary>
        public static void Save(ImageFileFormat imageFileFormat, string fileName, IImage image, int? quality = null)
        {
            using var options = quality.HasValue ? new Internals.Native.ImagePersistenceOptions() : null;
            options?.SetQuality(quality.Value);
            ImageBuffer.OnNative(image, nameof(ImagePersistence),
                native => Internals.Native.ImagePersistence.Save(imageFileFormat, fileName, native, options));
        }

        /// <summary>Loads an image file into a new image.</summary>
        public static IImage Load(string fileName)
        {
            using var native = new Internals.Native.PylonImage();
            Internals.Native.ImagePersistence.Load(fileName, native);
            var image = new ImageBuffer();
            image.Reset(native.GetPixelType(), (int)native.GetWidth(), (int)native.GetHeight(), (int)native.GetPaddingX(), native.GetOrientation());
            Marshal.Copy(native.GetBufferPointer(), (byte[])image.PixelData, 0, (int)native.GetImageSize());
            return image;
        }
    }
}
