/*
 * Wraps a native reusable image on top of IImage.Wrapper, adding Release alongside the inherited
 * image access. The base pointer is derived through IReusableImage__CastToParent. By default the
 * wrapper owns its native object and frees it with IReusableImage__Free.
 */
using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native;

internal interface IReusableImage : IImage
{
    void Release();

    internal class Wrapper : IImage.Wrapper, IReusableImage
    {
        private IntPtr _nativeObject;

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IReusableImage_Release", CallingConvention = CallingConvention.Cdecl)]
        private extern static void IReusableImage_Release(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IReusableImage__Free", CallingConvention = CallingConvention.Cdecl)]
        private extern static void IReusableImage__Free(IntPtr self);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IReusableImage__CastToParent", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IReusableImage__CastToParent(IntPtr self);

        internal IntPtr NativeObject
        {
            get => _nativeObject;
            set
            {
                _nativeObject = value;
                base.NativeObject = CastToParent();
            }
        }

        internal Wrapper(IntPtr nativeObject, bool shouldManageNativeMemory = true) : base(IntPtr.Zero, shouldManageNativeMemory)
        {
            NativeObject = nativeObject;
        }

        /// <summary>
        /// Release calls a different export from FreeNativeObject. It leaves the wrapper's pointer
        /// in place, whereas FreeNativeObject frees the object and zeroes the pointer.
        /// </summary>
        public void Release()
        {
            IReusableImage_Release(NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
        }

        /// <summary>
        /// Zeroing NativeObject after the free also zeroes the base pointer, because CastToParent
        /// returns zero for a zero pointer.
        /// </summary>
        private protected override void FreeNativeObject()
        {
            IReusableImage__Free(NativeObject);
            NativeObject = IntPtr.Zero;
        }

        private protected IntPtr CastToParent()
        {
            return NativeObject == IntPtr.Zero ? IntPtr.Zero : IReusableImage__CastToParent(NativeObject);
        }

        ~Wrapper()
        {
            Dispose(false);
        }
    }
}
