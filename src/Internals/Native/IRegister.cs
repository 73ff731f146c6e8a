/*
 * Wraps a native register value that is read and written as a raw byte block, and also reports the
 * register's length and address. It sits on top of IValue.Wrapper, whose pointer is derived
 * through IRegister__CastToParent. Every call passes the native exception pointer to
 * PInvoker.HandleExceptions.
 */
using Basler.Pylon.Internals.Native.Helpers;
using System;
using System.Runtime.InteropServices;

namespace Basler.Pylon.Internals.Native;

internal interface IRegister : IValue
{
    /// <summary>
    /// The defaults differ by direction: Set verifies unless told otherwise, while Get skips
    /// verification and allows cached data unless ignoreCache is true.
    /// </summary>
    void Set(IntPtr buffer, Int64 length, bool verify = true);
    void Get(IntPtr buffer, Int64 length, bool verify = false, bool ignoreCache = false);
    Int64 GetLength();
    Int64 GetAddress();


    internal class Wrapper : IValue.Wrapper, IRegister
    {
        private IntPtr _nativeObject;

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IRegister_Set", CallingConvention = CallingConvention.Cdecl)]
        private extern static void IRegister_Set(IntPtr self, IntPtr buffer, Int64 length, bool verify, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IRegister_Get", CallingConvention = CallingConvention.Cdecl)]
        private extern static void IRegister_Get(IntPtr self, IntPtr buffer, Int64 length, bool verify, bool ignoreCache, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IRegister_GetLength", CallingConvention = CallingConvention.Cdecl)]
        private extern static Int64 IRegister_GetLength(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IRegister_GetAddress", CallingConvention = CallingConvention.Cdecl)]
        private extern static Int64 IRegister_GetAddress(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IRegister__CastToParent", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IRegister__CastToParent(IntPtr self);

        internal IntPtr NativeObject
        {
            get => _nativeObject;
            set
            {
                _nativeObject = value;
                base.NativeObject = CastToParent();
            }
        }

        internal Wrapper(IntPtr nativeObject) : base(IntPtr.Zero)
        {
            NativeObject = nativeObject;
        }

        /// <summary>
        /// buffer and length go straight to native code, with no size check against GetLength on
        /// this side.
        /// </summary>
        public void Set(IntPtr buffer, Int64 length, bool verify = true)
        {
            IRegister_Set(NativeObject, buffer, length, verify, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
        }

        /// <summary>
        /// verify and ignoreCache are forwarded unchanged, and the data lands directly in the
        /// caller's buffer.
        /// </summary>
        public void Get(IntPtr buffer, Int64 length, bool verify = false, bool ignoreCache = false)
        {
            IRegister_Get(NativeObject, buffer, length, verify, ignoreCache, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
        }

        public Int64 GetLength()
        {
            var ret = IRegister_GetLength(NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            return ret;
        }

        public Int64 GetAddress()
        {
            var ret = IRegister_GetAddress(NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            return ret;
        }

        /// <summary>
        /// There is no free export for registers here, so a request to free the native object
        /// throws NotSupportedException.
        /// </summary>
        private protected override void FreeNativeObject() => throw new System.NotSupportedException();

        private protected IntPtr CastToParent()
        {
            return NativeObject == IntPtr.Zero ? IntPtr.Zero : IRegister__CastToParent(NativeObject);
        }

        ~Wrapper()
        {
            Dispose(false);
        }
    }
}
