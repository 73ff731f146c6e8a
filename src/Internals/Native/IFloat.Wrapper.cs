/*
 * Wraps a native floating-point value handle behind IFloat. It covers reading and writing the
 * value, its limits and increment, a list of valid values, unit and display metadata, and imposed
 * minimum and maximum. Every method calls a Basler.Pylon.ExternC export with the stored handle and
 * an exception out-pointer, passes that pointer to PInvoker.HandleExceptions, and returns or
 * converts the result only afterwards. Enum results such as IncMode, Representation and
 * DisplayNotation come back as plain values, so each managed enum must use the same underlying
 * numbers as the native one. Like the entry wrapper, it has no native free routine.
 */
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native;

internal interface IFloat : IValue
{
    void SetValue(double value, bool verify = true);
    double GetValue(bool verify = false, bool ignoreCache = false);
    double GetMin();
    double GetMax();
    bool HasInc();
    IncMode GetIncMode();
    double GetInc();
    IEnumerable<double> GetListOfValidValues(bool bounded);
    Representation GetRepresentation();
    string GetUnit();
    DisplayNotation GetDisplayNotation();
    long GetDisplayPrecision();

    void ImposeMin(double value);

    void ImposeMax(double value);

    internal new class Wrapper : IValue.Wrapper, IFloat
    {
        private IntPtr _nativeObject;

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IFloat_SetValue(IntPtr self, double value, bool verify,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern double IFloat_GetValue(IntPtr self, bool verify, bool ignoreCache,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern double IFloat_GetMin(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern double IFloat_GetMax(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IFloat_HasInc(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IncMode IFloat_GetIncMode(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern double IFloat_GetInc(IntPtr self, out IntPtr exception);

        /// <summary>
        /// P/Invoke binds arguments by position, so this order, with bounded after the two out
        /// parameters, is the order the native export receives. GetListOfValidValues passes its
        /// arguments in the same order.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IFloat_GetListOfValidValues(IntPtr self, out IntPtr items, out ulong count, bool bounded,
            out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern Representation IFloat_GetRepresentation(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IFloat_GetUnit(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern DisplayNotation IFloat_GetDisplayNotation(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern long IFloat_GetDisplayPrecision(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IFloat_ImposeMin(IntPtr self, double value, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IFloat_ImposeMax(IntPtr self, double value, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IFloat__CastToParent(IntPtr self);

        /// <summary>
        /// This follows the same scheme as the other wrappers: the field is set first because
        /// CastToParent reads it, then the base IValue pointer is recomputed from it.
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
        /// Passing IntPtr.Zero to the base and assigning afterwards routes the handle through the
        /// setter, so the base ends up with the cast parent pointer.
        /// </summary>
        internal Wrapper(IntPtr nativeObject)
            : base(IntPtr.Zero)
        {
            NativeObject = nativeObject;
        }

        /// <summary>
        /// verify defaults to true when setting but false when reading. These defaults are repeated
        /// on the interface, and callers going through IFloat use the interface's copy, so both
        /// must change together.
        /// </summary>
        public void SetValue(double value, bool verify = true)
        {
            IFloat_SetValue(NativeObject, value, verify, out var exception);
            PInvoker.HandleExceptions(exception);
        }

        /// <summary>
        /// verify and ignoreCache are passed straight through. The wrapper holds no value of its
        /// own beyond the native handle.
        /// </summary>
        public double GetValue(bool verify = false, bool ignoreCache = false)
        {
            var value = IFloat_GetValue(NativeObject, verify, ignoreCache, out var exception);
            PInvoker.HandleExceptions(exception);
            return value;
        }

        public double GetMin()
        {
            var value= IFloat_GetMin(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            return value;
        }

        public double GetMax()
        {
            var value = IFloat_GetMax(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            return value;
        }

        public bool HasInc()
        {
            var value = IFloat_HasInc(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            return value;
        }

        public IncMode GetIncMode()
        {
            var value = IFloat_GetIncMode(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            return value;
        }

        public double GetInc()
        {
            var value = IFloat_GetInc(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            return value;
        }

        /// <summary>
        /// The native call reports an items pointer and a count, which AsArrayOfDouble turns into
        /// the returned sequence. bounded is only forwarded.
        /// </summary>
        public IEnumerable<double> GetListOfValidValues(bool bounded)
        {
            IFloat_GetListOfValidValues(NativeObject, out var items, out var count, bounded, out var exception);
            PInvoker.HandleExceptions(exception);

            return (items).AsArrayOfDouble(count);
        }

        public Representation GetRepresentation()
        {
            var value = IFloat_GetRepresentation(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            return value;
        }

        public string GetUnit()
        {
            var value = IFloat_GetUnit(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            // The unit comes back as a native string pointer that AsString converts.
            return (value).AsString();
        }

        public DisplayNotation GetDisplayNotation()
        {
            var value = IFloat_GetDisplayNotation(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            return value;
        }

        public long GetDisplayPrecision()
        {
            var value = IFloat_GetDisplayPrecision(NativeObject, out var exception);
            PInvoker.HandleExceptions(exception);
            return value;
        }

        /// <summary>
        /// Imposed limits are forwarded unchanged to the native object. The wrapper keeps no copy
        /// of them.
        /// </summary>
        public void ImposeMin(double value)
        {
            IFloat_ImposeMin(NativeObject, value, out var exception);
            PInvoker.HandleExceptions(exception);
        }

        public void ImposeMax(double value)
        {
            IFloat_ImposeMax(NativeObject, value, out var exception);
            PInvoker.HandleExceptions(exception);
        }

        /// <summary>
        /// This wrapper has no native free routine for float values, so a base call to free throws
        /// NotSupportedException instead of releasing the handle.
        /// </summary>
        private protected override void FreeNativeObject() => throw new NotSupportedException();

        /// <summary>
        /// A zero handle gives a zero parent pointer without calling the native cast.
        /// </summary>
        private protected IntPtr CastToParent() => NativeObject == IntPtr.Zero ? IntPtr.Zero : IFloat__CastToParent(NativeObject);

        ~Wrapper()
        {
            Dispose(false);
        }
    }
}
