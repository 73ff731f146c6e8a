/*
 * Wraps a native boolean node. SetValue and GetValue pass their flags straight to the native calls
 * and hand the returned exception pointer to PInvoker.HandleExceptions. Assigning NativeObject
 * stores the pointer and passes a parent pointer, produced by the native cast, to IValue.Wrapper.
 * Its FreeNativeObject throws instead of freeing.
 */
using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
    internal interface IBoolean : IValue
    {
        void SetValue(bool value, bool verify = true);
        bool GetValue(bool verify = false, bool ignoreCache = false);

        internal class Wrapper : IValue.Wrapper, IBoolean
        {
            #region DllImport

            /// <summary>
            /// The bool parameters and return values here use default P/Invoke marshalling, which
            /// passes them as 4-byte integers.
            /// </summary>
            [DllImport(PInvoker.ExternC, 
                CallingConvention = CallingConvention.Cdecl)]
            private static extern void IBoolean_SetValue(
                IntPtr self,
                bool value,
                bool verify ,
                out IntPtr exception);

            [DllImport(PInvoker.ExternC, 
                CallingConvention = CallingConvention.Cdecl)]
            private static extern bool IBoolean_GetValue(
                IntPtr self,
                bool verify ,
                bool ignoreCache ,
                out IntPtr exception);

            [DllImport(PInvoker.ExternC, 
                CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr IBoolean__CastToParent(IntPtr self);

            #endregion

            #region Properties

            private IntPtr _nativeObject;

            internal IntPtr NativeObject
            {
                get => _nativeObject;
                set
                {
                    // The pointer must be stored first, because CastToParent reads this field.
                    _nativeObject = value;
                    
                    // propagate native object to base classes, except for the class that owns the actual object.

                    base.NativeObject = CastToParent();
                }
            }
            #endregion

            #region Constructor

            /// <summary>
            /// Zero goes to the base first; the real pointer then goes through the setter so the
            /// parent cast runs.
            /// </summary>
            internal Wrapper(IntPtr nativeObject)
                :base(IntPtr.Zero)
            {
                NativeObject = nativeObject;
            }

            #endregion

            #region IBoolean

            public void SetValue(bool value, bool verify = true)
            {
                IBoolean_SetValue(
                    NativeObject,
                    value,
                    verify,
                    out var exception
                );

                PInvoker.HandleExceptions(exception);
            }

            public bool GetValue(bool verify = false, bool ignoreCache = false)
            {
                var result = IBoolean_GetValue(
                    NativeObject,
                    verify,
                    ignoreCache,
                    out var exception
                );

                PInvoker.HandleExceptions(exception);
                return result;
            }

            #endregion

            #region Protected  

            private protected override void FreeNativeObject()
            {
                throw new NotSupportedException();
            }
            
            /// <summary>
            /// A zero pointer maps to zero without calling the native cast, so a wrapper built or
            /// cleared with zero never calls into it.
            /// </summary>
            private protected IntPtr CastToParent()
            {
                return NativeObject == IntPtr.Zero
                    ? IntPtr.Zero
                    : IBoolean__CastToParent(NativeObject);
            }
            #endregion

            ~Wrapper()
            {
                Dispose(false);
            }
        }
    }
}
