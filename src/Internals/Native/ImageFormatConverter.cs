/*
 * Wraps a native image format converter that turns a source image buffer into the configured
 * output pixel format. The managed object owns a native pointer that is set in a constructor and
 * released through FreeNativeObject, with a finalizer as a fallback. Each instance method passes
 * that pointer and an exception slot to an exported C function, and then hands the slot to
 * PInvoker.HandleExceptions before returning a result. A typical flow sets OutputPixelFormat,
 * optionally calls Initialize for a source type, asks GetBufferSizeForConversion how large the
 * destination must be, and then calls Convert. The two IsSupported checks are static and need no
 * instance.
 */
namespace Basler.Pylon.Internals.Native
{
    using System;
    using System.Runtime.InteropServices;
    using Basler.Pylon.Internals.Native.Helpers;

    internal class ImageFormatConverter : NativeObjectWrapper, IDisposable
    {
        #region public properties

        /// <summary>
        /// Holds the typed native pointer; the base class keeps its own copy, which the setter
        /// below keeps in sync.
        /// </summary>
        private IntPtr _nativeObject;

        internal IntPtr NativeObject
        {
            get { return _nativeObject; }
            // Every assignment also refreshes the base pointer through CastToParent, which returns
            // the same value here, so both copies always match.
            set { _nativeObject = value; base.NativeObject = CastToParent(); }
        }

        #endregion public properties


        #region standard constructors

        /// <summary>
        /// The base starts at IntPtr.Zero and the property setter then stores the real pointer in
        /// both places. Pass false for shouldManageNativeMemory when the caller keeps ownership of
        /// the native object.
        /// </summary>
        internal ImageFormatConverter(IntPtr nativeObject, bool shouldManageNativeMemory = true) : base(IntPtr.Zero, shouldManageNativeMemory)
        {
            NativeObject = nativeObject;
        }

        /// <summary>
        /// Creates a fresh native converter; going through the property keeps the base pointer in
        /// step with it.
        /// </summary>
        public ImageFormatConverter()
        {
            NativeObject = CImageFormatConverter__New();
        }

        #endregion standard constructors


        #region wrapped methods
        
        #endregion wrapped methods


        #region overrides

        #endregion overrides


        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CImageFormatConverter__New();
        /// <summary>
        /// Frees the native converter and then zeroes the pointer, which through the setter also
        /// clears the base copy.
        /// </summary>
        private protected override void FreeNativeObject()
        {
            CImageFormatConverter__Free(NativeObject);
            NativeObject = IntPtr.Zero;
        }

        #region functions with native invocations

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageFormatConverter_Initialize(IntPtr self, PixelType sourcePixelType, out IntPtr exception);
        /// <summary>
        /// Prepares the converter for one source pixel type ahead of conversion; native errors
        /// surface through HandleExceptions.
        /// </summary>
        public void Initialize(PixelType sourcePixelType)
        {
            IntPtr exception;
            CImageFormatConverter_Initialize(NativeObject, sourcePixelType, out exception);
            PInvoker.HandleExceptions(exception, null);
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern byte CImageFormatConverter_IsInitialized(IntPtr self, PixelType sourcePixelType, out IntPtr exception);
        /// <summary>
        /// The native side returns a byte, so any nonzero value counts as true.
        /// </summary>
        public bool IsInitialized(PixelType sourcePixelType)
        {
            byte result;
            IntPtr exception;
            result = CImageFormatConverter_IsInitialized(NativeObject, sourcePixelType, out exception);
            PInvoker.HandleExceptions(exception, null);
            return result != 0;
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageFormatConverter_Uninitialize(IntPtr self, out IntPtr exception);
        public void Uninitialize()
        {
            IntPtr exception;
            CImageFormatConverter_Uninitialize(NativeObject, out exception);
            PInvoker.HandleExceptions(exception, null);
        }

        /// <summary>
        /// The EntryPoint suffix picks one specific native overload; the managed name stays without
        /// it.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageFormatConverter_ImageHasDestinationFormat_2", CallingConvention = CallingConvention.Cdecl)]
        private static extern byte CImageFormatConverter_ImageHasDestinationFormat(IntPtr self, PixelType sourcePixelType, ulong sourcePaddingX, ImageOrientation sourceOrientation, out IntPtr exception);
        public bool ImageHasDestinationFormat(PixelType sourcePixelType, ulong sourcePaddingX, ImageOrientation sourceOrientation)
        {
            byte result;
            IntPtr exception;
            result = CImageFormatConverter_ImageHasDestinationFormat(NativeObject, sourcePixelType, sourcePaddingX, sourceOrientation, out exception);
            PInvoker.HandleExceptions(exception, null);
            return result != 0;
        }

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageFormatConverter_GetBufferSizeForConversion_2", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong CImageFormatConverter_GetBufferSizeForConversion(IntPtr self, PixelType sourcePixelType, uint sourceWidth, uint sourceHeight, out IntPtr exception);
        /// <summary>
        /// Returns the destination size the native converter computes for this type and size, for
        /// example for sizing the buffer that Convert writes into.
        /// </summary>
        public ulong GetBufferSizeForConversion(PixelType sourcePixelType, uint sourceWidth, uint sourceHeight)
        {
            ulong result;
            IntPtr exception;
            result = CImageFormatConverter_GetBufferSizeForConversion(NativeObject, sourcePixelType, sourceWidth, sourceHeight, out exception);
            PInvoker.HandleExceptions(exception, null);
            return result;
        }

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "CImageFormatConverter_Convert_4", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageFormatConverter_Convert(IntPtr self, IntPtr pDestinationBuffer, ulong destinationBufferSizeBytes, IntPtr pSourceBuffer, ulong sourceBufferSizeBytes, PixelType sourcePixelType, uint sourceWidth, uint sourceHeight, ulong sourcePaddingX, ImageOrientation sourceOrientation, out IntPtr exception);
        /// <summary>
        /// Both buffers are raw pointers that the caller supplies and keeps valid for the call,
        /// together with their byte sizes. The native side receives the source geometry, including
        /// padding and orientation, unchanged.
        /// </summary>
        public void Convert(IntPtr pDestinationBuffer, ulong destinationBufferSizeBytes, IntPtr pSourceBuffer, ulong sourceBufferSizeBytes, PixelType sourcePixelType, uint sourceWidth, uint sourceHeight, ulong sourcePaddingX, ImageOrientation sourceOrientation)
        {
            IntPtr exception;
            CImageFormatConverter_Convert(NativeObject, pDestinationBuffer, destinationBufferSizeBytes, pSourceBuffer, sourceBufferSizeBytes, sourcePixelType, sourceWidth, sourceHeight, sourcePaddingX, sourceOrientation, out exception);
            PInvoker.HandleExceptions(exception, null);
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern byte CImageFormatConverter_IsSupportedInputFormat(PixelType sourcePixelType, out IntPtr exception);
        /// <summary>
        /// Static because it only asks the native library about a pixel type; no converter instance
        /// is involved.
        /// </summary>
        public static bool IsSupportedInputFormat(PixelType sourcePixelType)
        {
            byte result;
            IntPtr exception;
            result = CImageFormatConverter_IsSupportedInputFormat(sourcePixelType, out exception);
            PInvoker.HandleExceptions(exception, null);
            return result != 0;
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern byte CImageFormatConverter_IsSupportedOutputFormat(PixelType destinationPixelType, out IntPtr exception);
        public static bool IsSupportedOutputFormat(PixelType destinationPixelType)
        {
            byte result;
            IntPtr exception;
            result = CImageFormatConverter_IsSupportedOutputFormat(destinationPixelType, out exception);
            PInvoker.HandleExceptions(exception, null);
            return result != 0;
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CImageFormatConverter_GetNodeMap(IntPtr self, out IntPtr exception);
        /// <summary>
        /// The node map pointer is wrapped with false as the second argument, unlike the default
        /// true that this file's own constructor uses.
        /// </summary>
        public INodeMap GetNodeMap()
        {
            IntPtr result, exception;
            result = CImageFormatConverter_GetNodeMap(NativeObject, out exception);
            PInvoker.HandleExceptions(exception, null);
            return new INodeMap.Wrapper(result, false);
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern PixelType CImageFormatConverter_GetOutputPixelFormat(IntPtr self, out IntPtr exception);
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageFormatConverter_SetOutputPixelFormat(IntPtr self, PixelType format, out IntPtr exception);
        /// <summary>
        /// There is no managed cache: every get and every set goes straight to the native
        /// converter.
        /// </summary>
        public PixelType OutputPixelFormat
        {
            get
            {
                PixelType result;
                IntPtr exception;
                result = CImageFormatConverter_GetOutputPixelFormat(NativeObject, out exception);
                PInvoker.HandleExceptions(exception, null);
                return result;
            }
            set
            {
                IntPtr exception;
                CImageFormatConverter_SetOutputPixelFormat(NativeObject, value, out exception);
                PInvoker.HandleExceptions(exception, null);
            }
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImageFormatConverter__Free(IntPtr self);

        #endregion functions with native invocations

        #region functions without native invocations

        /// <summary>
        /// Returns the pointer unchanged because no separate native base pointer is needed here.
        /// </summary>
        private protected IntPtr CastToParent()
        {
            return NativeObject;
        }

        #endregion functions without native invocations

        #region destructor and IDisposable support

        /// <summary>
        /// Finalizer path: Dispose(false) runs when the object was never disposed explicitly.
        /// </summary>
        ~ImageFormatConverter()
        {
            Dispose(false);
        }

        #endregion
    }
}
