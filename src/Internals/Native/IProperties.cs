/*
 * Wraps a native property set whose entries are name/value strings. Callers can list names, test
 * whether a name is present, read and write values, and check whether another set is a subset.
 * Each call goes to a Cdecl export, with the native exception pointer passed to
 * PInvoker.HandleExceptions before results are converted. Strings go in as UTF-8 and come back
 * through the AsString and AsArrayOfStrings helpers. The wrapper owns its native object by default
 * and releases it with IProperties__Free.
 */
using Basler.Pylon.Internals.Native.Helpers;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Basler.Pylon.Internals.Native;

internal interface IProperties : IDisposable
{
    int GetPropertyNames(List<string> propertyNames);
    bool GetPropertyAvailable(string name);
    bool GetPropertyValue(string name, out string? value);
    IProperties SetPropertyValue(string name, string value);
    bool IsSubset(IProperties subset);

    /// <summary>
    /// The public members are virtual, so derived wrappers can override individual property
    /// operations.
    /// </summary>
    internal class Wrapper : NativeObjectWrapper, IProperties
    {
        private IntPtr _nativeObject;

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IProperties_GetPropertyNames", CallingConvention = CallingConvention.Cdecl)]
        private extern static int IProperties_GetPropertyNames(IntPtr self, out IntPtr propertyNames, out ulong count, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IProperties_GetPropertyAvailable", CallingConvention = CallingConvention.Cdecl)]
        private extern static bool IProperties_GetPropertyAvailable(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IProperties_GetPropertyValue", CallingConvention = CallingConvention.Cdecl)]
        private extern static bool IProperties_GetPropertyValue(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, out IntPtr value, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IProperties_SetPropertyValue", CallingConvention = CallingConvention.Cdecl)]
        private extern static void IProperties_SetPropertyValue(IntPtr self,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IProperties_IsSubset", CallingConvention = CallingConvention.Cdecl)]
        private extern static bool IProperties_IsSubset(IntPtr self, IntPtr subset, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IProperties__Free", CallingConvention = CallingConvention.Cdecl)]
        private extern static void IProperties__Free(IntPtr self);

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
        /// Appends names to the caller's list and returns the export's int result unchanged. The
        /// names arrive as a native string array with a count and are converted by
        /// AsArrayOfStrings.
        /// </summary>
        public virtual int GetPropertyNames(List<string> propertyNames)
        {
            var ret = IProperties_GetPropertyNames(NativeObject, out var arrayPtr, out var count, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            propertyNames.AddRange(arrayPtr.AsArrayOfStrings(count));
            return ret;
        }

        public virtual bool GetPropertyAvailable(string name)
        {
            var ret = IProperties_GetPropertyAvailable(NativeObject, name, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            return ret;
        }

        /// <summary>
        /// value is assigned from the returned pointer whether the native call reports true or
        /// false; the bool result and value are set independently.
        /// </summary>
        public virtual bool GetPropertyValue(string name, out string? value)
        {
            var ret = IProperties_GetPropertyValue(NativeObject, name, out var ptr, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            value = ptr.AsString();
            return ret;
        }

        /// <summary>
        /// Returns this, so calls can be chained, for example SetPropertyValue(a,
        /// x).SetPropertyValue(b, y). Both strings are marshalled as UTF-8.
        /// </summary>
        public virtual IProperties SetPropertyValue(string name, string value)
        {
            IProperties_SetPropertyValue(NativeObject, name, value, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            return this;
        }

        /// <summary>
        /// subset must be an IProperties.Wrapper. For any other implementation, the as-cast yields
        /// null and reading NativeObject throws NullReferenceException.
        /// </summary>
        public virtual bool IsSubset(IProperties subset)
        {
            var ret = IProperties_IsSubset(NativeObject, (subset as IProperties.Wrapper)!.NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            return ret;
        }

        /// <summary>
        /// Frees the property set, then zeroes NativeObject, which also zeroes the base pointer
        /// through the setter.
        /// </summary>
        private protected override void FreeNativeObject()
        {
            IProperties__Free(NativeObject);
            NativeObject = IntPtr.Zero;
        }

        /// <summary>
        /// This type has no parent cast export, so the base pointer equals the stored pointer.
        /// </summary>
        private protected IntPtr CastToParent()
        {
            return NativeObject;
        }

        ~Wrapper()
        {
            Dispose(false);
        }
    }
}
