/*
 * Wraps a native options object that image saving reads, currently exposing only a quality value.
 * Instances either create their own native object or wrap an existing pointer. Unlike the other
 * wrappers here, the base pointer is obtained through a native cast. The cast is skipped when the
 * pointer is zero, which lets the object be freed safely and keeps its pointer consistent with its
 * state.
 */
namespace Basler.Pylon.Internals.Native
{
    using System;
    using System.Runtime.InteropServices;
    using Basler.Pylon.Internals.Native.Helpers;

    internal class ImagePersistenceOptions : NativeObjectWrapper, IDisposable
    {
        #region public properties

        private IntPtr _nativeObject;

        internal IntPtr NativeObject
        {
            get { return _nativeObject; }
            // The base copy is the result of a native cast rather than the same pointer, so the
            // two fields can hold different addresses.
            set { _nativeObject = value; base.NativeObject = CastToParent(); }
        }

        #endregion public properties


        #region standard constructors

        /// <summary>
        /// Accepts an existing native pointer; passing false for shouldManageNativeMemory leaves
        /// freeing it to the caller.
        /// </summary>
        internal ImagePersistenceOptions(IntPtr nativeObject, bool shouldManageNativeMemory = true) : base(IntPtr.Zero, shouldManageNativeMemory)
        {
            NativeObject = nativeObject;
        }

        public ImagePersistenceOptions()
        {
            // Creates a new native options object, which this instance then owns.
            NativeObject = CImagePersistenceOptions__New();
        }

        #endregion standard constructors


        #region wrapped methods
        
        #endregion wrapped methods


        #region overrides

        #endregion overrides


        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CImagePersistenceOptions__New();
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImagePersistenceOptions__Free(IntPtr self);
        /// <summary>
        /// After the free, assigning IntPtr.Zero goes through CastToParent, which returns Zero
        /// without calling native code, so the cast never runs on a freed pointer.
        /// </summary>
        private protected override void FreeNativeObject()
        {
            CImagePersistenceOptions__Free(NativeObject);
            NativeObject = IntPtr.Zero;
        }

        #region functions with native invocations

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CImagePersistenceOptions_SetQuality(IntPtr self, int quality, out IntPtr exception);
        /// <summary>
        /// The value is passed to native code unchecked; any range rule is enforced there and
        /// reported through HandleExceptions.
        /// </summary>
        public void SetQuality(int quality)
        {
            IntPtr exception;
            CImagePersistenceOptions_SetQuality(NativeObject, quality, out exception);
            PInvoker.HandleExceptions(exception, null);
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CImagePersistenceOptions_GetQuality(IntPtr self, out IntPtr exception);
        /// <summary>
        /// Reads the quality value currently stored in the native object.
        /// </summary>
        public int GetQuality()
        {
            int result;
            IntPtr exception;
            result = CImagePersistenceOptions_GetQuality(NativeObject, out exception);
            PInvoker.HandleExceptions(exception, null);
            return result;
        }

        #endregion functions with native invocations

        #region functions without native invocations

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CImagePersistenceOptions__CastToParent(IntPtr self);
        private protected IntPtr CastToParent()
        {
            // A zero pointer maps to zero directly; any other pointer is converted by the native
            // cast.
            return (NativeObject == IntPtr.Zero ? IntPtr.Zero : CImagePersistenceOptions__CastToParent(NativeObject));
        }

        #endregion functions without native invocations

        #region destructor and IDisposable support

        /// <summary>
        /// Fallback release when Dispose was never called explicitly.
        /// </summary>
        ~ImagePersistenceOptions()
        {
            Dispose(false);
        }

        #endregion
    }
}
