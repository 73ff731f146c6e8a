/*
 * Wraps the native transport layer factory. The factory is fetched as a shared instance rather
 * than created, so the wrapper never frees it. EnumerateTls turns a native array of transport
 * layer descriptions into TlInfo wrappers. A description, or a device class name, can then go to
 * CreateTl to get an ITransportLayer wrapper, and ReleaseTl hands such a wrapper's native pointer
 * back to the factory. Each native call reports errors through an out pointer that
 * PInvoker.HandleExceptions checks before results are used.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
    internal class TlFactory : IDeviceFactory.Wrapper
    {
        /// <summary>
        /// Pointer to the native factory itself. The base wrapper instead receives the parent-type
        /// pointer that CastToParent derives from it.
        /// </summary>
        private IntPtr _nativeObject;
        #region P-invoke declarations
        [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CTlFactory_GetInstance(out IntPtr exception);
        [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
        private static extern int CTlFactory_EnumerateTls(IntPtr self, out IntPtr list, out ulong count, out IntPtr exception);
        [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "CTlFactory_CreateTl_1", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CTlFactory_CreateTl(IntPtr self, IntPtr tlInfo, out IntPtr exception);
        [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "CTlFactory_CreateTl_2", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CTlFactory_CreateTl(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string deviceClass, out IntPtr exception);
        [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
        private static extern void CTlFactory_ReleaseTl(IntPtr self, IntPtr tl, out IntPtr exception);
        [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CTlFactory__CastToParent(IntPtr self);
        #endregion

        internal IntPtr NativeObject
        {
            get => _nativeObject;
            set
            {
                _nativeObject = value;
                // ReSharper disable once VirtualMemberCallInConstructor
                base.NativeObject = CastToParent();
            }
        }

        #region IDeviceFactory.Wrapper Implementation

        public TlFactory()
            : base(IntPtr.Zero)
        {
            #region P-invoke initialization
            // Fetches the shared native factory instead of allocating one, which is why
            // FreeNativeObject refuses to free it.
            NativeObject = CTlFactory_GetInstance(out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            #endregion
        }

        public int EnumerateTls(List<TlInfo> list)
        {
            #region P-invoke call to CTlFactory_EnumerateTls
            // Besides the int result, the native side hands back an array pointer and its element
            // count.
            var result = CTlFactory_EnumerateTls(NativeObject, out var arrayPtr, out var arrayLen, out var exception);
            PInvoker.HandleExceptions(exception);
            #endregion

            // Each array element is wrapped in a TlInfo, with NativeArray.FreeTlInfoArray passed
            // along as the third argument. The wrappers are appended, so entries already in list
            // are kept. The native int result is returned unchanged.
            list.AddRange(arrayPtr.AsArrayOfObjects(
                              arrayLen,
                              p => new TlInfo(p),
                              NativeArray.FreeTlInfoArray)!);

            return result;
        }

        public ITransportLayer CreateTl(TlInfo tlInfo)
        {
            #region P-invoke call to CTlFactory_CreateTl
            var result = CTlFactory_CreateTl(NativeObject, tlInfo.NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            #endregion
            // Unlike the string overload, there is no zero check here, so the caller always gets a
            // wrapper.
            return new ITransportLayer.Wrapper(result);
        }

        public ITransportLayer? CreateTl(string deviceClass)
        {
            #region P-invoke call to CTlFactory_CreateTl
            var result = CTlFactory_CreateTl(NativeObject, deviceClass, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            #endregion
            // A zero pointer from the native side becomes null for the caller.
            if (result != IntPtr.Zero)
            {
                return new ITransportLayer.Wrapper(result);
            }
            else
            {
                return null;
            }
        }

        public void ReleaseTl(ITransportLayer tl)
        {
            #region P-invoke call to CTlFactory_ReleaseTl
            // tl must be an ITransportLayer.Wrapper, such as one returned by CreateTl. Any other
            // implementation makes the as-cast null, and reading NativeObject then throws
            // NullReferenceException.
            CTlFactory_ReleaseTl(NativeObject, (tl as ITransportLayer.Wrapper)!.NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            #endregion
        }

        #endregion

        #region Overrides of ObjectWrapper
        /// <summary>
        /// Always throws NotSupportedException, because the native factory is a shared singleton.
        /// </summary>
        private protected override void FreeNativeObject()
            => throw new NotSupportedException("CTlFactory native object is a singleton - should not be freed.");

        /// <summary>
        /// A zero pointer short-circuits to zero, so CTlFactory__CastToParent is never called with
        /// it.
        /// </summary>
        private protected IntPtr CastToParent()
            => NativeObject == IntPtr.Zero
                   ? IntPtr.Zero
                   : CTlFactory__CastToParent(NativeObject);

        #endregion

        ~TlFactory()
        {
            Dispose(false);
        }
    }
}
