/*
 * Wraps a native stream that reads a file from a device, addressed through a node map and a file
 * name. The caller creates the stream, opens it with a node map and a name, reads into its own
 * buffer, and then closes it. The native function names follow istream members: good, fail and
 * gcount report the state after the last operation. Each call passes the native pointer and an
 * exception slot, and checks the slot with HandleExceptions.
 */
namespace Basler.Pylon.Internals.Native
{
    using System;
    using System.Runtime.InteropServices;
    using Basler.Pylon.Internals.Native.Helpers;

    internal class InputDevFileStream : NativeObjectWrapper, IDisposable
    {
        #region public properties

        /// <summary>
        /// Typed native pointer; the setter mirrors it into the base class.
        /// </summary>
        private IntPtr _nativeObject;

        internal IntPtr NativeObject
        {
            get { return _nativeObject; }
            set { _nativeObject = value; base.NativeObject = CastToParent(); }
        }

        #endregion public properties


        #region standard constructors

        /// <summary>
        /// Wraps an existing native stream; pass false for shouldManageNativeMemory when the caller
        /// owns it.
        /// </summary>
        internal InputDevFileStream(IntPtr nativeObject, bool shouldManageNativeMemory = true) : base(IntPtr.Zero, shouldManageNativeMemory)
        {
            NativeObject = nativeObject;
        }

        public InputDevFileStream()
        {
            // Creates a new native stream, which still has to be opened before reading.
            NativeObject = IDevFileStream__New();
        }

        #endregion standard constructors


        #region wrapped methods
        
        #endregion wrapped methods


        #region overrides

        #endregion overrides


        /// <summary>
        /// The EntryPoint suffix binds a specific native constructor overload.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IDevFileStream__New_5", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IDevFileStream__New();
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IDevFileStream__Free(IntPtr self);
        /// <summary>
        /// Frees the native stream and zeroes the pointer so the base copy is cleared as well.
        /// </summary>
        private protected override void FreeNativeObject()
        {
            IDevFileStream__Free(NativeObject);
            NativeObject = IntPtr.Zero;
        }

        #region functions with native invocations

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IDevFileStream_is_open(IntPtr self, out IntPtr exception);
        /// <summary>
        /// Result of the native is_open query, passed through unchanged.
        /// </summary>
        public bool IsOpen()
        {
            bool result;
            IntPtr exception;
            result = IDevFileStream_is_open(NativeObject, out exception);
            PInvoker.HandleExceptions(exception, null);
            return result;
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IDevFileStream_good(IntPtr self, out IntPtr exception);
        /// <summary>
        /// Maps to the native good query; check it after Open or Read to see whether the stream is
        /// still usable.
        /// </summary>
        public bool IsGood()
        {
            bool result;
            IntPtr exception;
            result = IDevFileStream_good(NativeObject, out exception);
            PInvoker.HandleExceptions(exception, null);
            return result;
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IDevFileStream_fail(IntPtr self, out IntPtr exception);
        /// <summary>
        /// Maps to the native fail query, the counterpart of IsGood.
        /// </summary>
        public bool HasFailed()
        {
            bool result;
            IntPtr exception;
            result = IDevFileStream_fail(NativeObject, out exception);
            PInvoker.HandleExceptions(exception, null);
            return result;
        }

        /// <summary>
        /// fileName is marshalled as UTF-8, like file names elsewhere.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IDevFileStream_open(IntPtr self, IntPtr @interface, [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName, out IntPtr exception);
        public void Open(INodeMap @interface, string fileName)
        {
            IntPtr exception;
            // @interface must be an INodeMap.Wrapper, because the as-cast is dereferenced without
            // a null check.
            IDevFileStream_open(NativeObject, (@interface as INodeMap.Wrapper).NativeObject, fileName, out exception);
            PInvoker.HandleExceptions(exception, null);
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IDevFileStream_read(IntPtr self, IntPtr buffer, long count, out IntPtr exception);
        /// <summary>
        /// buffer must point to at least count writable bytes; the native side writes into it
        /// directly.
        /// </summary>
        public void Read(IntPtr buffer, long count)
        {
            IntPtr exception;
            IDevFileStream_read(NativeObject, buffer, count, out exception);
            PInvoker.HandleExceptions(exception, null);
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern long IDevFileStream_gcount(IntPtr self, out IntPtr exception);
        /// <summary>
        /// Returns the native gcount after a Read, so call it right after Read to learn how much
        /// arrived.
        /// </summary>
        public long Count()
        {
            long result;
            IntPtr exception;
            result = IDevFileStream_gcount(NativeObject, out exception);
            PInvoker.HandleExceptions(exception, null);
            return result;
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IDevFileStream_close(IntPtr self, out IntPtr exception);
        /// <summary>
        /// Closes the stream; the native object itself stays allocated until the wrapper is freed.
        /// </summary>
        public void Close()
        {
            IntPtr exception;
            IDevFileStream_close(NativeObject, out exception);
            PInvoker.HandleExceptions(exception, null);
        }

        #endregion functions with native invocations

        #region functions without native invocations

        private protected IntPtr CastToParent()
        {
            // Same pointer as NativeObject, because no native cast is needed for this type.
            return NativeObject;
        }

        #endregion functions without native invocations

        #region destructor and IDisposable support

        /// <summary>
        /// Fallback release through Dispose(false) when the stream wrapper was never disposed
        /// explicitly.
        /// </summary>
        ~InputDevFileStream()
        {
            Dispose(false);
        }

        #endregion
    }
}
