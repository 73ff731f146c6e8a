/*
 * Wraps a native enumeration-entry handle behind the IEnumEntry interface and forwards each query
 * to an exported C function in Basler.Pylon.ExternC. Every call passes the stored handle and an
 * exception out-pointer, hands that pointer to PInvoker.HandleExceptions, and only then returns
 * the result. The wrapper keeps two handles in step: its own typed pointer, and the pointer in the
 * base IValue.Wrapper obtained by casting it to the parent type.
 */
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native;

internal interface IEnumEntry : IValue
{
    long GetValue();
    string GetSymbolic();
    double GetNumericValue();
    bool IsSelfClearing();

    internal new class Wrapper : IValue.Wrapper, IEnumEntry
    {
        private IntPtr _nativeObject;

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern long IEnumEntry_GetValue(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IEnumEntry_GetSymbolic(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern double IEnumEntry_GetNumericValue(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IEnumEntry_IsSelfClearing(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IEnumEntry__CastToParent(IntPtr self);

        /// <summary>
        /// Hides the base property. The setter stores the entry pointer first because CastToParent
        /// reads it, then recomputes the base pointer, so assigning IntPtr.Zero clears both.
        /// </summary>
        internal IntPtr NativeObject
        {
            get => _nativeObject;
            set
            {
                _nativeObject = value;
                base.NativeObject = CastToParent();
            }
        }

        /// <summary>
        /// The base is built with IntPtr.Zero and the real handle is set afterwards, so the parent
        /// pointer is derived through the native cast rather than passed in unchanged.
        /// </summary>
        internal Wrapper(IntPtr nativeObject)
            : base(IntPtr.Zero)
        {
            NativeObject = nativeObject;
        }

        public long GetValue()
        {
            var result = IEnumEntry_GetValue(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            return result;
        }

        public string GetSymbolic()
        {
            var result = IEnumEntry_GetSymbolic(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            return (result).AsString();
        }

        public double GetNumericValue()
        {
            var result = IEnumEntry_GetNumericValue(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            return result;
        }

        public bool IsSelfClearing()
        {
            var result = IEnumEntry_IsSelfClearing(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            return result;
        }

        /// <summary>
        /// Entries have no native free routine here, so any base path that calls this throws
        /// NotSupportedException.
        /// </summary>
        private protected override void FreeNativeObject() => throw new NotSupportedException();

        private protected IntPtr CastToParent() => NativeObject == IntPtr.Zero ? IntPtr.Zero : IEnumEntry__CastToParent(NativeObject);

        ~Wrapper()
        {
            Dispose(false);
        }
    }
}
