/*
 * Wraps a native enumeration handle behind IEnumeration: reading its symbolic names and entries,
 * getting and setting its integer value, and looking up entries by name or integer. Each method
 * calls a Basler.Pylon.ExternC export with the stored handle, passes the exception out-pointer to
 * PInvoker.HandleExceptions, and only then converts the result. Entries come back as
 * IEnumEntry.Wrapper objects around native pointers, and arrays, single entries and zero pointers
 * each take their own conversion path. Unlike the entry wrapper, this one has a native free
 * routine, and freeing zeroes both its own handle and the base's handle.
 */
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native;

internal interface IEnumeration : IValue
{
    void GetSymbolics(List<string> symbolics);
    void GetEntries(List<IEnumEntry> entries);
    void SetIntValue(long value, bool verify = true);
    long GetIntValue(bool verify = false, bool ignoreCache = false);
    IEnumEntry? GetEntryByName(string symbolic);
    IEnumEntry? GetEntry(long intValue);
    IEnumEntry GetCurrentEntry(bool verify = false, bool ignoreCache = false);

    internal new class Wrapper : IValue.Wrapper, IEnumeration
    {
        private IntPtr _nativeObject;

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IEnumeration_GetSymbolics(IntPtr self, out IntPtr symbolics, out ulong count,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IEnumeration_GetEntries(IntPtr self, out IntPtr entries, out ulong count,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IEnumeration_SetIntValue(IntPtr self, long value, bool verify, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern long IEnumeration_GetIntValue(IntPtr self, bool verify, bool ignoreCache,
            out IntPtr exception);

        /// <summary>
        /// The symbolic name is marshalled as a null-terminated UTF-8 string.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IEnumeration_GetEntryByName(IntPtr self,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string symbolic, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IEnumeration_GetEntry(IntPtr self, long intValue, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IEnumeration_GetCurrentEntry(IntPtr self, bool verify, bool ignoreCache,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IEnumeration__Free(IntPtr self);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IEnumeration__CastToParent(IntPtr self);

        /// <summary>
        /// The setter assigns the field before calling CastToParent, which reads it. A zero handle
        /// short-circuits to a zero parent pointer without a native call.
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

        internal Wrapper(IntPtr nativeObject)
            : base(IntPtr.Zero)
        {
            NativeObject = nativeObject;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it. The native side reports a string array
        /// pointer and its count, which AsArrayOfStrings reads.
        /// </summary>
        public void GetSymbolics(List<string> symbolics)
        {
            IEnumeration_GetSymbolics(NativeObject, out var symbolicsNative, out var count, out var exception);
            PInvoker.HandleExceptions(exception);
            symbolics.AddRange((symbolicsNative).AsArrayOfStrings(count));
        }

        public void GetEntries(List<IEnumEntry> entries)
        {
            IEnumeration_GetEntries(NativeObject, out var entriesNative, out var count, out var exception);
            PInvoker.HandleExceptions(exception);
            
            // Each native element pointer becomes its own IEnumEntry.Wrapper, and
            // NativeArray.FreeEnumEntryArray is handed over as the callback for the native array
            // itself.
            entries.AddRange((entriesNative).AsArrayOfObjects(count, p => new IEnumEntry.Wrapper(p), (a) => NativeArray.FreeEnumEntryArray(a)));
        }

        /// <summary>
        /// The defaults here and on the interface must agree. C# takes default argument values from
        /// the static type at the call site, so a caller holding an IEnumeration gets the
        /// interface's defaults.
        /// </summary>
        public void SetIntValue(long value, bool verify = true)
        {
            IEnumeration_SetIntValue(NativeObject, value, verify, out var exception);
            PInvoker.HandleExceptions(exception);
        }

        public long GetIntValue(bool verify = false, bool ignoreCache = false)
        {
            var value = IEnumeration_GetIntValue(NativeObject, verify, ignoreCache, out var exception);
            PInvoker.HandleExceptions(exception);
            return value;
        }

        public IEnumEntry? GetEntryByName(string symbolic)
        {
            var ptr = IEnumeration_GetEntryByName(NativeObject, symbolic, out var exception);
            PInvoker.HandleExceptions(exception);
            
            // A zero pointer yields null rather than a wrapper around IntPtr.Zero. GetEntry
            // follows the same rule.
            return ptr == IntPtr.Zero ? null : new IEnumEntry.Wrapper(ptr);
        }

        public IEnumEntry? GetEntry(long intValue)
        {
            var ptr = IEnumeration_GetEntry(NativeObject, intValue, out var exception);
            PInvoker.HandleExceptions(exception);
            
            return ptr == IntPtr.Zero ? null : new IEnumEntry.Wrapper(ptr);
        }

        public IEnumEntry GetCurrentEntry(bool verify = false, bool ignoreCache = false)
        {
            var ptr = IEnumeration_GetCurrentEntry(NativeObject, verify, ignoreCache, out var exception);
            PInvoker.HandleExceptions(exception);
            
            // There is no zero check here, so this method never returns null. A zero pointer would
            // produce a wrapper whose base pointer is also zero.
            return new IEnumEntry.Wrapper(ptr);
        }

        private protected override void FreeNativeObject()
        {
            // Setting NativeObject to zero after freeing goes through the setter, so the base
            // parent pointer is cleared too and no freed handle is kept.
            IEnumeration__Free(NativeObject);
            NativeObject = IntPtr.Zero;
        }

        private protected IntPtr CastToParent() => NativeObject == IntPtr.Zero ? IntPtr.Zero : IEnumeration__CastToParent(NativeObject);

        ~Wrapper()
        {
            Dispose(false);
        }
    }
}
