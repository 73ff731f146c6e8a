/*
 * Abstract wrapper over a native info object that exposes named string properties and a device
 * class. Subclasses provide the native pointer through the protected constructor. Every accessor
 * forwards that pointer and an exception slot to the native library, and reports failures through
 * PInvoker.HandleExceptions. Property lookups and writes use UTF-8 names and values. IsSubset
 * compares this object with another info object on the native side.
 */
namespace Basler.Pylon.Internals.Native
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Basler.Pylon.Internals.Native.Helpers;

    internal abstract class InfoBase : NativeObjectWrapper, IProperties, IDisposable
    {
        #region public properties

        private IntPtr _nativeObject;

        /// <summary>
        /// The base copy receives CastToParent's result, which is the same pointer here.
        /// </summary>
        internal IntPtr NativeObject
        {
            get { return _nativeObject; }
            set { _nativeObject = value; base.NativeObject = CastToParent(); }
        }

        #endregion public properties

        #region standard constructors

        /// <summary>
        /// Protected, so only subclasses can supply the native pointer and choose whether this
        /// wrapper manages its memory.
        /// </summary>
        protected InfoBase(IntPtr nativeObject, bool shouldManageNativeMemory = true) : base(IntPtr.Zero, shouldManageNativeMemory)
        {
            NativeObject = nativeObject;
        }

        #endregion standard constructors


        #region wrapped methods
        
        #endregion wrapped methods


        #region overrides

        #endregion overrides

        #region functions with native invocations

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CInfoBase_GetDeviceClass(IntPtr self, out IntPtr exception);
        /// <summary>
        /// The returned pointer is converted with AsString before HandleExceptions runs, so the
        /// conversion happens even when the call reported an error.
        /// </summary>
        public string GetDeviceClass()
        {
            string result;
            IntPtr exception;
            result = CInfoBase_GetDeviceClass(NativeObject, out exception).AsString();
            PInvoker.HandleExceptions(exception, null);
            return result;
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CInfoBase_GetPropertyNames(IntPtr self, out IntPtr names, out ulong count, out IntPtr exception);
        /// <summary>
        /// Appends to the caller's list without clearing it, so calling twice with the same list
        /// duplicates the names. The native count decides how many strings are read. The int result
        /// is the native return value, passed through unchanged.
        /// </summary>
        public virtual int GetPropertyNames(List<string> names)
        {
            int result;
            IntPtr nativeNames;
            UInt64 count;
            IntPtr exception;
            result = CInfoBase_GetPropertyNames(NativeObject, out nativeNames, out count, out exception);
            PInvoker.HandleExceptions(exception, null);
            names.AddRange(nativeNames.AsArrayOfStrings(count));
            return result;
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CInfoBase_GetPropertyAvailable(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, out IntPtr exception);
        /// <summary>
        /// bool returns here use default marshalling, unlike the byte-then-nonzero pattern the
        /// converter uses.
        /// </summary>
        public virtual bool GetPropertyAvailable(string name)
        {
            bool result;
            IntPtr exception;
            result = CInfoBase_GetPropertyAvailable(NativeObject, name, out exception);
            PInvoker.HandleExceptions(exception, null);
            return result;
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CInfoBase_GetPropertyValue(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, out IntPtr value, out IntPtr exception);
        /// <summary>
        /// value is read from the native pointer only after HandleExceptions, so a reported error
        /// throws before value is assigned. The bool result comes straight from native code.
        /// </summary>
        public virtual bool GetPropertyValue(string name, out string value)
        {
            bool result;
            IntPtr nativeValue, exception;

            result = CInfoBase_GetPropertyValue(NativeObject, name, out nativeValue, out exception);
            PInvoker.HandleExceptions(exception, null);
            value = nativeValue.AsString();
            return result;
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CInfoBase_SetPropertyValue(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value, out IntPtr exception);
        /// <summary>
        /// Returns this so that several property writes can be chained.
        /// </summary>
        public virtual IProperties SetPropertyValue(string name, string value)
        {
            IntPtr exception;
            CInfoBase_SetPropertyValue(NativeObject, name, value, out exception);
            PInvoker.HandleExceptions(exception, null);
            return this;
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CInfoBase_IsUserProvided(IntPtr self, out IntPtr exception);
        /// <summary>
        /// Asks native code whether the info object is marked as user provided, and passes its
        /// answer through.
        /// </summary>
        public virtual bool IsUserProvided()
        {
            bool result;
            IntPtr exception;
            result = CInfoBase_IsUserProvided(NativeObject, out exception);
            PInvoker.HandleExceptions(exception, null);
            return result;
        }

        [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CInfoBase_IsSubset(IntPtr self, IntPtr subset, out IntPtr exception);
        /// <summary>
        /// subset goes to the native call as its native pointer, so it must be an InfoBase.
        /// </summary>
        public virtual bool IsSubset(IProperties subset)
        {
            bool result;
            IntPtr exception;
            result = CInfoBase_IsSubset(NativeObject, (subset as InfoBase)!.NativeObject, out exception);
            PInvoker.HandleExceptions(exception, null);
            return result;
        }

        #endregion functions with native invocations

        #region functions without native invocations

        /// <summary>
        /// Same pointer as NativeObject; called from the property setter on every assignment.
        /// </summary>
        private protected IntPtr CastToParent()
        {
            return NativeObject;
        }

        #endregion functions without native invocations
    }
}
