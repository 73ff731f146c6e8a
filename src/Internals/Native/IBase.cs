/*
 * Declares the access-mode query and an abstract wrapper that stores its native pointer unchanged
 * and forwards that same pointer to NativeObjectWrapper. GetAccessMode passes the pointer to the
 * native call and hands the returned exception pointer to PInvoker.HandleExceptions before
 * returning. Among the wrappers shown, only this one frees its native object in FreeNativeObject;
 * the others throw.
 */
using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
    internal interface IBase : IDisposable
    {
        AccessMode GetAccessMode();

        internal abstract class Wrapper : NativeObjectWrapper, IBase
        {
            #region DllImport

            [DllImport(PInvoker.ExternC, 
                CallingConvention = CallingConvention.Cdecl)]
            private static extern AccessMode IBase_GetAccessMode(
                IntPtr self,
                out IntPtr exception);

            [DllImport(PInvoker.ExternC, 
                CallingConvention = CallingConvention.Cdecl)]
            private static extern void IBase__Free(IntPtr self);

            #endregion

            #region Properties

            private IntPtr _nativeObject;

            /// <summary>
            /// This property hides the base class's NativeObject, so each wrapper level keeps its
            /// own copy of the pointer, and assigning here also updates the base copy.
            /// </summary>
            internal IntPtr NativeObject
            {
                get => _nativeObject;
                set
                {
                    _nativeObject = value;
                    
                    // propagate native object to base classes, except for the class that owns the actual object.

                    base.NativeObject = CastToParent();
                }
            }

            #endregion
            
            #region Constructor

            /// <summary>
            /// The base is built with a zero pointer and the real pointer is assigned afterwards,
            /// so it passes through the setter and reaches the base as well.
            /// </summary>
            internal Wrapper(IntPtr nativeObject, bool shouldManageNativeMemory = true)
                :base(IntPtr.Zero, shouldManageNativeMemory)
            {
                NativeObject = nativeObject;
            }

            #endregion

            #region IBase

            public AccessMode GetAccessMode()
            {
                var result = IBase_GetAccessMode(
                    NativeObject,
                    out var exception);
                
                PInvoker.HandleExceptions(exception);
                return result;
            }

            #endregion
            
            #region Protected 
            
            /// <summary>
            /// Zeroing after the free also clears the base copy through the setter, so no level is
            /// left holding the freed address.
            /// </summary>
            private protected override void FreeNativeObject()
            {
                IBase__Free(NativeObject);
                NativeObject = IntPtr.Zero;
            }

            private protected IntPtr CastToParent()
            {
                return NativeObject;
            }
            
            #endregion

            ~Wrapper()
            {
                Dispose(false);
            }
        }
    }
}
