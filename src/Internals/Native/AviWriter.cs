#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using Basler.Pylon.Internals.Native.Helpers;
using Basler.Pylon.Internals.Enums;



namespace Basler.Pylon.Internals.Native
{
    /// <summary>
    /// Allows creating AVI image sequences.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class AviWriter : NativeObjectWrapper, IDisposable
    {
        #region Construction and Destruction

        /// <summary>
        /// Constructs an AviWriter object which can create AVI image sequences.
        /// </summary>
        public AviWriter()
        {
            // Creates the native writer. The NativeObject setter also hands the pointer to the
            // base wrapper.
            NativeObject = CAviWriter__New();
        }
        #endregion

        #region Methods
        /// <summary>Opens an AVI recording session.</summary>
        /// <param name="filename">Path and name of the output file.</param>
        /// <param name="framesPerSecondPlayback">Adjust the playback speed of the resulting video stream.</param>
        /// <param name="pixelType">Pixel format which is internally used for encoding the image data.</param>
        /// <param name="width">Width of each image that shall be added later on.</param>
        /// <param name="height">Height of each image that shall be added later on.</param>
        /// <param name="orientation">Determines the standard orientation of the image data (this can be overridden by the IImage::Orientation setting).</param>
        /// <param name="compressionOptions">Optional codec-specific options.</param>
        /// <remarks>
        /// Please note, that each AviWriter instance processes only one session at a time. To start a new AVI recording with the same AviWriter instance,
        /// call Close() first if it was previously opened and not closed.
        /// </remarks>
        public void Open(string filename, double framesPerSecondPlayback, PixelType pixelType, uint width, uint height,
            ImageOrientation orientation = ImageOrientation.BottomUp, AviCompressionOptions? compressionOptions = null)
        {
            // Options are copied into unmanaged memory because the native call takes a raw
            // pointer. Without options, a zero pointer is passed.
            var paOptions = compressionOptions.HasValue
                ? Marshal.AllocHGlobal(Marshal.SizeOf<AviCompressionOptions>())
                : IntPtr.Zero;

            IntPtr exception;
            try {
                if (compressionOptions.HasValue) {
                    // false: the new block holds no earlier struct whose fields would need freeing
                    // first.
                    Marshal.StructureToPtr(compressionOptions.Value, paOptions, false);
                }
                CAviWriter_Open(NativeObject, filename, framesPerSecondPlayback, pixelType, width, height, orientation, paOptions, out exception);
            }
            finally {
                // Freed in every case, including when StructureToPtr or the native call throws, so
                // the block never outlives Open.
                if (paOptions != IntPtr.Zero) {
                    Marshal.FreeHGlobal(paOptions);
                }
            }
            // Native errors come back through the out pointer instead of as a throw. They become a
            // managed exception only after the options memory is released.
            PInvoker.HandleExceptions(exception);
        }

        /// <summary>Determines whether the AVI session has been opened.</summary>
        /// <returns>True if Open() has been called before.</returns>
        public bool IsOpen()
        {
            bool result;
            IntPtr exception;
            result = CAviWriter_IsOpen(NativeObject, out exception);
            // The error pointer is checked before the result is returned, so a failed native call
            // never yields a result.
            PInvoker.HandleExceptions(exception);
            return result;
        }

        /// <summary>Closes the AVI recording.</summary>
        /// <remarks>
        /// Every successful call to Open() must be accompanied by a call to Close(), otherwise data will be lost.
        /// </remarks>
        public void Close()
        {
            IntPtr exception;
            CAviWriter_Close(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
        }

        // Add overloads.
        /// <summary>Adds a new image to the AVI file.</summary>
        /// <param name="image">BayerGBRG8 or Mono8 image to record (color images must be converted prior to submitting them to this method).</param>
        /// <param name="keyFrameSelection">
        /// <para>
        /// Determines whether this image shall be used as keyframe.
        /// </para>
        /// <para>
        /// Only keyframes can be seeked in the resulting file. All other images will be decoded on the fly to the next
        /// keyframe. In short, application using the resulting AVI file should expect faster seeking when keyframes
        /// are used.
        /// </para>
        /// </param>
        /// <remarks>
        /// The first added image <b>must</b> be a keyframe.
        /// </remarks>
        public void Add(IImage image, KeyFrameSelection keyFrameSelection = KeyFrameSelection.Auto)
        {
            IntPtr exception;
            // The image must be an IImage.Wrapper, because its native handle is what the native
            // writer receives.
            CAviWriter_Add(NativeObject, (image as IImage.Wrapper).NativeObject, keyFrameSelection, out exception);
            PInvoker.HandleExceptions(exception);
        }

        #region Raw buffer

        /// <summary>Adds a new image to the AVI file.</summary>
        /// <param name="buffer">A pointer to the first pixel which shall be recorded.</param>
        /// <param name="bufferSize">The number of bytes which are available at the pointer "buffer".</param>
        /// <param name="pixelType">Pixel type of the image data.</param>
        /// <param name="width">Width of each image that shall be added later on.</param>
        /// <param name="height">Height of each image that shall be added later on.</param>
        /// <param name="paddingX">If the image contains row padding, this value adjusts the offsets accordingly (0 if no padding is present).</param>
        /// <param name="orientation">Determines how the first pixel is ordered inside the memory buffer.</param>
        /// <param name="keyFrameSelection">
        /// <para>
        /// Determines whether this image shall be used as keyframe.
        /// </para>
        /// <para>
        /// Only keyframes can be seeked in the resulting file. All other images will be decoded on the fly to the next
        /// keyframe. In short, application using the resulting AVI file should expect faster seeking when keyframes
        /// are used.
        /// </para>
        /// </param>
        /// <remarks>
        /// The first added image <b>must</b> be a keyframe.
        /// </remarks>
        public void Add(IntPtr buffer, UInt64 bufferSize, PixelType pixelType, uint width, uint height, UInt64 paddingX,
            ImageOrientation orientation, KeyFrameSelection keyFrameSelection = KeyFrameSelection.Auto)
        {
            IntPtr exception;
            // bufferSize tells the native side how many bytes it may read at buffer. The memory
            // must stay valid until the call returns.
            CAviWriter_Add(NativeObject, buffer, bufferSize, pixelType, width, height, paddingX, orientation, keyFrameSelection, out exception);
            PInvoker.HandleExceptions(exception);
        }
        #endregion

        // CanAddWithoutConversion overloads.
        /// <summary>Determines whether an image can be added without loss of quality or time (= without conversion).</summary>
        /// <param name="pixelType">Pixel format of the image.</param>
        /// <param name="width">Width of each image that shall be added later on.</param>
        /// <param name="height">Height of each image that shall be added later on.</param>
        /// <param name="paddingX">If the image contains row padding, this value adjusts the offsets accordingly (0 if no padding is present).</param>
        /// <param name="orientation">Determines how the first pixel is ordered inside the memory buffer.</param>
        /// <returns>True if value can be added without conversion</returns>
        public bool CanAddWithoutConversion(PixelType pixelType, uint width, uint height, UInt64 paddingX,
            ImageOrientation orientation)
        {
            bool result;
            IntPtr exception;
            result = CAviWriter_CanAddWithoutConversion(NativeObject, pixelType, width, height, paddingX, orientation, out exception);
            PInvoker.HandleExceptions(exception);
            return result;
        }
        /// <summary>Determines whether an image can be added without loss of quality or time (= without conversion).</summary>
        /// <param name="image">The image to add.</param>
        /// <returns>True if value can be added without conversion.</returns>
        public bool CanAddWithoutConversion(IImage image)
        {
            bool result;
            IntPtr exception;
            // Same requirement as Add: only an IImage.Wrapper supplies the native image handle.
            result = CAviWriter_CanAddWithoutConversion(NativeObject, (image as IImage.Wrapper).NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return result;
        }

        /// <summary>Gets the number of images which have been added to the current AVI session.</summary>
        /// <returns>Number of images added.</returns>
        public UInt64 GetCountOfAddedImages()
        {
            UInt64 result;
            IntPtr exception;
            result = CAviWriter_GetCountOfAddedImages(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return result;
        }

        /// <summary>Gets the total number of bytes which have been encoded and written to disk.</summary>
        /// <returns>Number of bytes encoded.</returns>
        /// <remarks>
        /// This value is updated each time a keyframe is added or the AVI session is closed.
        /// </remarks>
        public UInt64 GetImageDataBytesWritten()
        {
            UInt64 result;
            IntPtr exception;
            // Updated only on keyframes and on Close. Between keyframes it can lag behind the
            // added images.
            result = CAviWriter_GetImageDataBytesWritten(NativeObject, out exception);
            PInvoker.HandleExceptions(exception);
            return result;
        }

        #endregion
        #region Private

        #region Construction and Destruction
        /// <summary>
        /// Wraps an existing native writer. IntPtr.Zero goes to the base first, then the setter
        /// stores the real pointer in both places. shouldManageNativeMemory goes to the base
        /// unchanged.
        /// </summary>
        internal AviWriter(IntPtr nativeObject, bool shouldManageNativeMemory = true) : base(IntPtr.Zero, shouldManageNativeMemory)
        {
            NativeObject = nativeObject;
        }
        /// <summary>
        /// Zeroing the handle after the free keeps a later call from passing the freed pointer
        /// again.
        /// </summary>
        private protected override void FreeNativeObject()
        {
            CAviWriter__Free(NativeObject);
            NativeObject = IntPtr.Zero;
        }
        /// <summary>
        /// Finalizer path: only Dispose(false) runs, so other managed objects are not touched here.
        /// </summary>
        ~AviWriter()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// The parent pointer is the writer pointer itself.
        /// </summary>
        private protected IntPtr CastToParent()
        {
            return NativeObject;
        }
        #endregion

        internal IntPtr NativeObject
        {
            get { return _nativeObject; }
            // The derived and base pointers are always set together. Assigning _nativeObject alone
            // would leave the base wrapper holding a stale handle.
            set
            {
                _nativeObject = value;
                base.NativeObject = CastToParent();
            }
        }

        private IntPtr _nativeObject;

        #region DLL Export imports

        #region Construction and Destruction

        /// <summary>
        /// All imports use Cdecl and must match the export names exactly. A wrong name fails only
        /// at the first call, with EntryPointNotFoundException.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CAviWriter__New", CallingConvention = CallingConvention.Cdecl)]
        static extern private IntPtr CAviWriter__New();

        #region Methods

        /// <summary>
        /// filename is marshaled as UTF-8, so non-ASCII paths reach the native side intact.
        /// compressionOptions is zero when no options are given.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CAviWriter_Open", CallingConvention = CallingConvention.Cdecl)]
        static extern private void CAviWriter_Open(IntPtr self,
            [MarshalAs(UnmanagedType.LPUTF8Str)]String filename,
            double framesPerSecondPlayback,
            PixelType pixelType,
            uint width,
            uint height,
            ImageOrientation orientation,
            [Out()]IntPtr compressionOptions,
            [Out()]out IntPtr exception);

        /// <summary>
        /// The native side returns a one-byte bool. Without I1, the default four-byte BOOL
        /// marshaling would read bytes the native side never set.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CAviWriter_IsOpen", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern private bool CAviWriter_IsOpen(IntPtr self,
            [Out()]out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CAviWriter_Close", CallingConvention = CallingConvention.Cdecl)]
        static extern private void CAviWriter_Close(IntPtr self,
            [Out()]out IntPtr exception);

        /// <summary>
        /// The _1 and _2 suffixes give the C exports distinct names, while the managed overloads
        /// share one name.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CAviWriter_Add_1", CallingConvention = CallingConvention.Cdecl)]
        static extern private void CAviWriter_Add(IntPtr self,
            IntPtr image,
            KeyFrameSelection keyFrameSelection,
            [Out()]out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CAviWriter_Add_2", CallingConvention = CallingConvention.Cdecl)]
        static extern private void CAviWriter_Add(IntPtr self,
            IntPtr buffer,
            UInt64 bufferSize,
            PixelType pixelType,
            uint width,
            uint height,
            UInt64 paddingX,
            ImageOrientation orientation,
            KeyFrameSelection keyFrameSelection,
            [Out()]out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CAviWriter_CanAddWithoutConversion_1", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern private bool CAviWriter_CanAddWithoutConversion(IntPtr self,
            PixelType pixelType,
            uint width,
            uint height,
            UInt64 paddingX,
            ImageOrientation orientation,
            [Out()]out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CAviWriter_CanAddWithoutConversion_2", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern private bool CAviWriter_CanAddWithoutConversion(IntPtr self,
            IntPtr image,
            [Out()]out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CAviWriter_GetCountOfAddedImages", CallingConvention = CallingConvention.Cdecl)]
        static extern private UInt64 CAviWriter_GetCountOfAddedImages(IntPtr self,
            [Out()]out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CAviWriter_GetImageDataBytesWritten", CallingConvention = CallingConvention.Cdecl)]
        static extern private UInt64 CAviWriter_GetImageDataBytesWritten(IntPtr self,
            [Out()]out IntPtr exception);

        #region Destructor
        /// <summary>
        /// Called from FreeNativeObject. The handle must not be used after this call.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CAviWriter__Free", CallingConvention = CallingConvention.Cdecl)]
        static extern private void CAviWriter__Free(IntPtr self);

        #endregion
        #endregion

        #endregion

        #region Downcasting DLL Export imports

        #region Public
        #endregion
        #region Private
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CAviWriter__CastToParent", CallingConvention = CallingConvention.Cdecl)]
        static extern private IntPtr CAviWriter__CastToParent(IntPtr self);

        #endregion
        #endregion

        #endregion

    }
}
