using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Exceptions;

namespace Basler.Pylon.Internals.Native.Helpers
{
    /// <summary>
    /// Name of the native runtime library, as used in the DllImport attributes.
    /// </summary>
    internal static class DllNames
    {
        public const string BaslerPylonExternC = "Basler.Pylon.ExternC";
    }

    /// <summary>
    /// Base of the native wrappers: the library name and the check of the exception slot that
    /// every native call fills.
    /// </summary>
    internal class PInvoker
    {
        public const string ExternC = DllNames.BaslerPylonExternC;
        public const string DllName = DllNames.BaslerPylonExternC;

        /// <summary>
        /// Layout of the native EXCEPTION_DETAILS record; strings are UTF-8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct ExceptionRecord
        {
            public int Type;
            public IntPtr Description;
            public IntPtr SourceFileName;
            public int SourceLine;
        }

        [DllImport(ExternC, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExceptionDetails__Free(IntPtr details);

        /// <summary>
        /// Does nothing for a zero pointer. Otherwise reads and frees the native record, runs
        /// onError and throws the matching exception.
        /// </summary>
        public static void HandleExceptions(IntPtr exception, Action onError = null)
        {
            if (exception == IntPtr.Zero)
                return;
            var record = Marshal.PtrToStructure<ExceptionRecord>(exception);
            var details = new ExceptionDetails
            {
                Type = (ExceptionType)record.Type,
                Description = Marshal.PtrToStringUTF8(record.Description),
                SourceFileName = Marshal.PtrToStringUTF8(record.SourceFileName),
                SourceLine = record.SourceLine
            };
            ExceptionDetails__Free(exception);
            onError?.Invoke();
            throw ExceptionFactory.CreateException(details);
        }
    }

    /// <summary>
    /// Builds native exception records for exceptions thrown in managed callbacks.
    /// </summary>
    internal static class ExceptionDetailsPointerBuilder
    {
        public delegate void DestroyExceptionDetailsDelegate(IntPtr details);

        /// <summary>
        /// A field, so the one delegate handed to native code stays alive.
        /// </summary>
        public static readonly DestroyExceptionDetailsDelegate DestroyExceptionDetails = Destroy;

        public static IntPtr Build(Exception exception)
        {
            var details = ExceptionFactory.CreateExceptionDetails(exception);
            var record = new PInvoker.ExceptionRecord
            {
                Type = (int)details.Type,
                Description = Marshal.StringToCoTaskMemUTF8(details.Description),
                SourceFileName = Marshal.StringToCoTaskMemUTF8(details.SourceFileName),
                SourceLine = details.SourceLine
            };
            var ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf<PInvoker.ExceptionRecord>());
            Marshal.StructureToPtr(record, ptr, false);
            return ptr;
        }

        private static void Destroy(IntPtr details)
        {
            if (details == IntPtr.Zero)
                return;
            var record = Marshal.PtrToStructure<PInvoker.ExceptionRecord>(details);
            Marshal.FreeCoTaskMem(record.Description);
            Marshal.FreeCoTaskMem(record.SourceFileName);
            Marshal.FreeCoTaskMem(details);
        }
    }

    /// <summary>
    /// Frees the arrays of handles that native getters hand out; the elements are not freed.
    /// </summary>
    internal static class NativeArray
    {
        [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "NativeArray_FreeValueArray", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeValueArray(IntPtr array);
        [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "NativeArray_FreeDeviceInfoArray", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeDeviceInfoArray(IntPtr array);
        [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "NativeArray_FreeEnumEntryArray", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeEnumEntryArray(IntPtr array);
        [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "NativeArray_FreeNodeArray", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeNodeArray(IntPtr array);
        [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "NativeArray_FreeInterfaceInfoArray", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeInterfaceInfoArray(IntPtr array);
        [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "NativeArray_FreeTlInfoArray", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeTlInfoArray(IntPtr array);
    }

    /// <summary>
    /// Converts the strings and arrays that native calls hand out.
    /// </summary>
    internal static class IntPtrExtensions
    {
        [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
        private static extern void NativeString__Free(IntPtr str);
        [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
        private static extern void NativeStringArray__Free(IntPtr array, ulong count);
        [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
        private static extern void NativeArray__Free(IntPtr array);

        /// <summary>
        /// Converts an owned UTF-8 string and frees it. Zero gives null.
        /// </summary>
        public static string AsString(this IntPtr str)
        {
            if (str == IntPtr.Zero)
                return null;
            var result = Marshal.PtrToStringUTF8(str);
            NativeString__Free(str);
            return result;
        }

        /// <summary>
        /// Converts a UTF-8 string that stays owned by native code.
        /// </summary>
        public static string AsConstString(this IntPtr str)
        {
            return Marshal.PtrToStringUTF8(str);
        }

        public static List<string> AsArrayOfStrings(this IntPtr array, ulong count)
        {
            var result = new List<string>();
            if (array == IntPtr.Zero)
                return result;
            for (int i = 0; i < (int)count; ++i)
                result.Add(Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(array, i * IntPtr.Size)));
            NativeStringArray__Free(array, count);
            return result;
        }

        public static List<double> AsArrayOfDouble(this IntPtr array, ulong count)
        {
            var result = new double[count];
            if (array == IntPtr.Zero)
                return new List<double>();
            Marshal.Copy(array, result, 0, (int)count);
            NativeArray__Free(array);
            return new List<double>(result);
        }

        public static List<long> AsArrayOfInt64(this IntPtr array, ulong count)
        {
            var result = new long[count];
            if (array == IntPtr.Zero)
                return new List<long>();
            Marshal.Copy(array, result, 0, (int)count);
            NativeArray__Free(array);
            return new List<long>(result);
        }

        /// <summary>
        /// Wraps every element, then frees the array with freeArray.
        /// </summary>
        public static List<T> AsArrayOfObjects<T>(this IntPtr array, ulong count, Func<IntPtr, T> make, Action<IntPtr> freeArray)
        {
            var result = new List<T>();
            if (array == IntPtr.Zero)
                return result;
            for (int i = 0; i < (int)count; ++i)
                result.Add(make(Marshal.ReadIntPtr(array, i * IntPtr.Size)));
            freeArray(array);
            return result;
        }
    }

    /// <summary>
    /// An optional output value; a null instance means the caller does not want it.
    /// </summary>
    internal class Optional<T>
    {
        public T Value { get; set; }
    }

    internal static class OptionalExtensions
    {
        public static void SafeSetValue<T>(this Optional<T> optional, T value)
        {
            if (optional != null)
                optional.Value = value;
        }
    }
}

namespace Basler.Pylon.Internals.Exceptions
{
    /// <summary>
    /// Managed form of the native EXCEPTION_DETAILS record.
    /// </summary>
    internal class ExceptionDetails
    {
        public ExceptionType Type { get; set; }
        public string Description { get; set; }
        public string SourceFileName { get; set; }
        public int SourceLine { get; set; }
    }
}
