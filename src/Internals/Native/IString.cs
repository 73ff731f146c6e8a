/*
 * Wraps a native string value on top of IValue.Wrapper: writing text, reading it back and
 * reporting the maximum length. Text goes in as UTF-8 and comes back through the AsString helper.
 * Every call passes the native exception pointer to PInvoker.HandleExceptions first.
 */
using Basler.Pylon.Internals.Native.Helpers;
using System;
using System.Runtime.InteropServices;

namespace Basler.Pylon.Internals.Native;

internal interface IString : IValue
{
    /// <summary>
    /// The defaults mirror IRegister: writes verify by default, while reads neither verify nor
    /// bypass the cache.
    /// </summary>
    void SetValue(string value, bool verify = true);
    string? GetValue(bool verify = false, bool ignoreCache = false);
    Int64 GetMaxLength();

    internal class Wrapper : IValue.Wrapper, IString
    {
        private IntPtr _nativeObject;

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IString_SetValue", CallingConvention = CallingConvention.Cdecl)]
        private extern static void IString_SetValue(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string value, bool verify, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IString_GetValue", CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr IString_GetValue(IntPtr self, bool verify, bool ignoreCache, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IString_GetMaxLength", CallingConvention = CallingConvention.Cdecl)]
        private extern static Int64 IString_GetMaxLength(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IString__CastToParent", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IString__CastToParent(IntPtr self);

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
        /// value is marshalled as a null-terminated UTF-8 string, and verify is forwarded
        /// unchanged.
        /// </summary>
        public void SetValue(string value, bool verify = true)
        {
            IString_SetValue(NativeObject, value, verify, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
        }

        /// <summary>
        /// The result is nullable because it comes from AsString applied to the returned pointer;
        /// no managed buffer is allocated here.
        /// </summary>
        public string? GetValue(bool verify = false, bool ignoreCache = false)
        {
            var ptr = IString_GetValue(NativeObject, verify, ignoreCache, out IntPtr exception);
            PInvoker.HandleExceptions(exception);

            return ptr.AsString();
        }

        public Int64 GetMaxLength()
        {
            var ret = IString_GetMaxLength(NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            return ret;
        }

        /// <summary>
        /// There is no free export for strings here, so a request to free the native object throws
        /// NotSupportedException.
        /// </summary>
        private protected override void FreeNativeObject() => throw new System.NotSupportedException();

        private protected IntPtr CastToParent()
        {
            return NativeObject == IntPtr.Zero ? IntPtr.Zero : IString__CastToParent(NativeObject);
        }

        ~Wrapper()
        {
            Dispose(false);
        }
    }
}
