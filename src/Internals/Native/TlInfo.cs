/*
 * Wraps one native transport layer description. It is either created fresh or adopted from an
 * existing pointer, such as an array element that TlFactory.EnumerateTls converts. The native
 * pointer is kept here, while the base InfoBase receives the parent-type pointer from
 * CTlInfo__CastToParent. FreeNativeObject releases the native description and zeroes both copies.
 */
using System;
using System.Runtime.InteropServices;

using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
    internal class TlInfo : InfoBase
    {
        private IntPtr _nativeObject;
        #region P-invoke declarations
        [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CTlInfo__New();
        [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
        private static extern void CTlInfo__Free(IntPtr self);
        [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CTlInfo__CastToParent(IntPtr self);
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

        /// <summary>
        /// Adopts an existing pointer. The base starts at zero and is filled in by the setter.
        /// </summary>
        internal TlInfo(IntPtr nativeObject, bool shouldManageNativeMemory = true)
            : base(IntPtr.Zero, shouldManageNativeMemory)
        {
            this.NativeObject = nativeObject;
        }

        public TlInfo()
            : base(IntPtr.Zero, true)
        {
            #region P-invoke initialization
            // Creates a new native description. The base constructor above is told to manage its
            // memory.
            NativeObject = CTlInfo__New();
            #endregion
        }

        #region Overrides of ObjectWrapper
        private protected override void FreeNativeObject()
        {
            CTlInfo__Free(NativeObject);
            NativeObject = IntPtr.Zero;
        }

        /// <summary>
        /// A zero pointer short-circuits to zero, so the native cast is never called with it.
        /// FreeNativeObject relies on this when it clears NativeObject through the setter.
        /// </summary>
        private protected IntPtr CastToParent()
            => NativeObject == IntPtr.Zero
                   ? IntPtr.Zero
                   : CTlInfo__CastToParent(NativeObject);

        #endregion

        ~TlInfo()
        {
            Dispose(false);
        }
    }
}
