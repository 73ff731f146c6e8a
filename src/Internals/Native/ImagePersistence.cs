/*
 * Provides static entry points that save images to files and load them back through the native
 * library. One Save overload takes a raw pixel buffer with its full geometry, and the other takes
 * a wrapped image object. Load fills an existing wrapped image from a file. File names are sent as
 * UTF-8, and an optional options object is passed as its native pointer, or IntPtr.Zero when it is
 * absent.
 */
namespace Basler.Pylon.Internals.Native
{
    using System;
    using System.Runtime.InteropServices;
    using Basler.Pylon.Internals.Native.Helpers;

    /// <summary>
    /// Inherits from PInvoker only for its helpers; every member is static, so instances are never
    /// needed.
    /// </summary>
    internal class ImagePersistence : PInvoker
    {
        #region public properties
        #endregion public properties

        #region standard constructors
        #endregion standard constructors

        #region wrapped methods
        #endregion wrapped methods

        #region overrides
        #endregion overrides

        #region functions with native invocations

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImagePersistence_Save_1", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImagePersistence_Save(ImageFileFormat imageFileFormat, [MarshalAs(UnmanagedType.LPUTF8Str)] string filename, IntPtr buffer, ulong bufferSize, PixelType pixelType, uint width, uint height, ulong paddingX, ImageOrientation orientation, IntPtr options, out IntPtr exception);
        /// <summary>
        /// Saves a caller-owned buffer described by size, pixel type, dimensions, padding and
        /// orientation. A null options argument becomes IntPtr.Zero.
        /// </summary>
        public static void Save(ImageFileFormat imageFileFormat, string fileName, IntPtr buffer, ulong bufferSize, PixelType pixelType, uint width, uint height, ulong paddingX, ImageOrientation orientation, ImagePersistenceOptions options = null)
        {
            IntPtr exception;
            CImagePersistence_Save(imageFileFormat, fileName, buffer, bufferSize, pixelType, width, height, paddingX, orientation, (options != null ? options.NativeObject : IntPtr.Zero), out exception);
            PInvoker.HandleExceptions(exception, null);
        }

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImagePersistence_Save_2", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImagePersistence_Save(ImageFileFormat imageFileFormat, [MarshalAs(UnmanagedType.LPUTF8Str)] string filename, IntPtr image, IntPtr options, out IntPtr exception);
        /// <summary>
        /// image must be an IImage.Wrapper, because any other implementation makes the as-cast null
        /// and the property access throws before the native call.
        /// </summary>
        public static void Save(ImageFileFormat imageFileFormat, string fileName, IImage image, ImagePersistenceOptions options = null)
        {
            IntPtr exception;
            CImagePersistence_Save(imageFileFormat, fileName, (image as IImage.Wrapper).NativeObject, (options != null ? options.NativeObject : IntPtr.Zero), out exception);
            PInvoker.HandleExceptions(exception, null);
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImagePersistence_Load([MarshalAs(UnmanagedType.LPUTF8Str)] string filename, IntPtr image, out IntPtr exception);
        /// <summary>
        /// Loads into the image object the caller passes in rather than returning a new one, so
        /// that image must also be an IImage.Wrapper.
        /// </summary>
        public static void Load(string fileName, IImage image)
        {
            IntPtr exception;
            CImagePersistence_Load(fileName, (image as IImage.Wrapper).NativeObject, out exception);
            PInvoker.HandleExceptions(exception, null);
        }

        #endregion functions with native invocations

        #region functions without native invocations
        #endregion functions without native invocations

        #region destructor and IDisposable support
        #endregion
    }
}
