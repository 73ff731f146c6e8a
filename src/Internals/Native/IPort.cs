/*
 * Wraps a native port that reads and writes raw bytes at addresses. Each call is forwarded to a
 * Cdecl export, and the native exception pointer is passed to PInvoker.HandleExceptions. The class
 * derives from IBase.Wrapper, whose pointer is kept in step through IPort__CastToParent, and by
 * default it is marked as owning its native object. INodeMap.Wrapper.Connect relies on receiving
 * this concrete type.
 */
using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native;

internal interface IPort : IBase, IDisposable
{
    void Read(IntPtr buffer, Int64 address, Int64 length);
    void Write(IntPtr buffer, Int64 address, Int64 length);

    internal class Wrapper : IBase.Wrapper, IPort
    {
        private IntPtr _nativeObject;

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IPort_Read", CallingConvention = CallingConvention.Cdecl)]
        private extern static void IPort_Read(IntPtr self, IntPtr buffer, Int64 address, Int64 length, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IPort_Write", CallingConvention = CallingConvention.Cdecl)]
        private extern static void IPort_Write(IntPtr self, IntPtr buffer, Int64 address, Int64 length, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IPort__Free", CallingConvention = CallingConvention.Cdecl)]
        private extern static void IPort__Free(IntPtr self);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IPort__CastToParent", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IPort__CastToParent(IntPtr self);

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
        /// buffer goes to native code as a raw pointer together with address and length. No size or
        /// bounds check happens on this side, so the caller must keep the memory valid for the
        /// stated length.
        /// </summary>
        public void Read(IntPtr buffer, Int64 address, Int64 length)
        {
            IPort_Read(NativeObject, buffer, address, length, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
        }

        public void Write(IntPtr buffer, Int64 address, Int64 length)
        {
            IPort_Write(NativeObject, buffer, address, length, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
        }

        /// <summary>
        /// After IPort__Free the pointer is set to zero. CastToParent then skips the native cast,
        /// so the base pointer becomes zero as well.
        /// </summary>
        private protected override void FreeNativeObject()
        {
            IPort__Free(NativeObject);
            NativeObject = IntPtr.Zero;
        }

        private protected IntPtr CastToParent()
        {
            return NativeObject == IntPtr.Zero ? IntPtr.Zero : IPort__CastToParent(NativeObject);
        }

        ~Wrapper()
        {
            Dispose(false);
        }
    }
}
