/*
 * Wraps a native category node whose one operation lists its child features. GetFeatures receives
 * a native array and a count, turns each element into a generic IValue.Wrapper, and returns them
 * as a new list. Pointer handling follows the same pattern as the other node wrappers: a native
 * cast to the parent on assignment, and no freeing at this level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
    internal interface ICategory : IValue
    {
        void GetFeatures(out List<IValue> features);

        internal class Wrapper : IValue.Wrapper, ICategory
        {
            #region DllImport

            /// <summary>
            /// The count arrives as a 64-bit unsigned integer and is given to AsArrayOfObjects
            /// unchanged.
            /// </summary>
            [DllImport(PInvoker.ExternC, 
                CallingConvention = CallingConvention.Cdecl)]
            private static extern void ICategory_GetFeatures(
                IntPtr self,
                out IntPtr features,
                out UInt64 count,
                out IntPtr exception);

            [DllImport(PInvoker.ExternC, 
                CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr ICategory__CastToParent(IntPtr self);

            #endregion

            #region Properties

            private IntPtr _nativeObject;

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
            /// Zero goes to the base first; the setter then stores the pointer and pushes its cast
            /// parent down.
            /// </summary>
            internal Wrapper(IntPtr nativeObject)
                :base(IntPtr.Zero)
            {
                NativeObject = nativeObject;
            }

            #endregion

            #region ICategory

            public void GetFeatures(out List<IValue> features)
            {
                ICategory_GetFeatures(
                    NativeObject,
                    out var featuresRaw,
                    out var count,
                    out var exception);

                PInvoker.HandleExceptions(exception);

                // Each element is wrapped as a plain IValue.Wrapper whatever its node kind, so
                // callers see only IValue. NativeArray.FreeValueArray is handed to the conversion
                // together with the count, and a count of 3 yields a three-element list.
                features = featuresRaw.AsArrayOfObjects<IValue.Wrapper>(count,
                    p => new IValue.Wrapper(p),
                    NativeArray.FreeValueArray)
                    .Cast<IValue>().ToList();
            }

            #endregion
            #region Protected 

            private protected override void FreeNativeObject()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Zero maps to zero without a native call.
            /// </summary>
            private protected IntPtr CastToParent()
            {
                return NativeObject == IntPtr.Zero
                    ? IntPtr.Zero
                    : ICategory__CastToParent(NativeObject);
            }
            
            #endregion

            ~Wrapper()
            {
                Dispose(false);
            }
        }
    }
}
