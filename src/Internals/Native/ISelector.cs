/*
 * Wraps a native selector interface, reporting whether the object is a selector and listing the
 * features it selects and the features that select it. Both lists come back as native arrays that
 * become IValue wrappers, with NativeArray.FreeValueArray supplied for releasing the array. It
 * derives from IBase.Wrapper through ISelector__CastToParent and owns its native object by
 * default.
 */
using Basler.Pylon.Internals.Native.Helpers;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Basler.Pylon.Internals.Native;

internal interface ISelector : IBase, IDisposable
{
    bool IsSelector();
    void GetSelectedFeatures(List<IValue> features);
    void GetSelectingFeatures(List<IValue> features);

    internal class Wrapper : IBase.Wrapper, ISelector
    {
        private IntPtr _nativeObject;

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "ISelector_IsSelector", CallingConvention = CallingConvention.Cdecl)]
        private extern static bool ISelector_IsSelector(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "ISelector_GetSelectedFeatures", CallingConvention = CallingConvention.Cdecl)]
        private extern static void ISelector_GetSelectedFeatures(IntPtr self, out IntPtr features, out ulong count, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "ISelector_GetSelectingFeatures", CallingConvention = CallingConvention.Cdecl)]
        private extern static void ISelector_GetSelectingFeatures(IntPtr self, out IntPtr features, out ulong count, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "ISelector__Free", CallingConvention = CallingConvention.Cdecl)]
        private extern static void ISelector__Free(IntPtr self);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "ISelector__CastToParent", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ISelector__CastToParent(IntPtr self);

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
        /// Returns the native flag after the exception check; no state is kept on the managed side.
        /// </summary>
        public bool IsSelector()
        {
            var ret = ISelector_IsSelector(NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            return ret;
        }

        /// <summary>
        /// Appends to the caller's list, keeping any entries already there. Each pointer becomes an
        /// IValue.Wrapper built with its defaults.
        /// </summary>
        public void GetSelectedFeatures(List<IValue> features)
        {
            ISelector_GetSelectedFeatures(NativeObject, out var arrayPtr, out var count, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            features.AddRange(arrayPtr.AsArrayOfObjects(count, ptr => new IValue.Wrapper(ptr), NativeArray.FreeValueArray));
        }

        /// <summary>
        /// Same pattern as GetSelectedFeatures, for the reverse direction of the relation.
        /// </summary>
        public void GetSelectingFeatures(List<IValue> features)
        {
            ISelector_GetSelectingFeatures(NativeObject, out var arrayPtr, out var count, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            features.AddRange(arrayPtr.AsArrayOfObjects(count, ptr => new IValue.Wrapper(ptr), NativeArray.FreeValueArray));
        }

        /// <summary>
        /// After ISelector__Free the pointer is zeroed, and the setter clears the base pointer as
        /// well.
        /// </summary>
        private protected override void FreeNativeObject()
        {
            ISelector__Free(NativeObject);
            NativeObject = IntPtr.Zero;
        }

        private protected IntPtr CastToParent()
        {
            return NativeObject == IntPtr.Zero ? IntPtr.Zero : ISelector__CastToParent(NativeObject);
        }

        ~Wrapper()
        {
            Dispose(false);
        }
    }
}
