/*
 * Wraps a native value node. ToString and FromString convert the value to and from text, GetNode
 * returns a node wrapper, and IsValueCacheValid reports the cache state. Every call checks the
 * returned exception pointer through PInvoker.HandleExceptions. Setting NativeObject also stores
 * the parent-cast pointer in the IBase base wrapper.
 */
using Basler.Pylon.Internals.Native.Helpers;
using System.Runtime.InteropServices;

namespace Basler.Pylon.Internals.Native {
    internal interface IValue : IBase {
        INode GetNode();

        string ToString(bool verify = false, bool ignoreCache = false);

        void FromString(string valueStr, bool verify = true);

        bool IsValueCacheValid();

        internal class Wrapper : IBase.Wrapper, IValue {
            /// <summary>
            /// Holds the value pointer; the base class holds its separately cast parent pointer.
            /// </summary>
            private nint _nativeObject;

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern nint IValue_GetNode(nint self, out nint exception);

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern nint IValue_ToString(nint self, bool verify, bool ignoreCache, out nint exception);

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern void IValue_FromString(nint self, [MarshalAs(UnmanagedType.LPUTF8Str)] string valueStr, bool verify, out nint exception);

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern bool IValue_IsValueCacheValid(nint self, out nint exception);

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern nint IValue__CastToParent(nint self);

            internal nint NativeObject {
                get => _nativeObject;
                // The field must be set first, because CastToParent reads it to derive the base
                // pointer.
                set {
                    _nativeObject = value;
                    base.NativeObject = CastToParent();
                }
            }

            /// <summary>
            /// The base is built with zero and then overwritten by the setter's parent cast; a zero
            /// input leaves both pointers at zero.
            /// </summary>
            internal Wrapper(nint nativeObject) : base(nint.Zero, false) {
                NativeObject = nativeObject;
            }

            public INode GetNode() {
                nint result = IValue_GetNode(NativeObject, out var exception);
                PInvoker.HandleExceptions(exception);
                return new INode.Wrapper(result);
            }

            public string ToString(bool verify = false, bool ignoreCache = false) {
                // The native call returns a text pointer that AsString turns into a managed
                // string. Verification and cache bypass are both off unless requested.
                var result = IValue_ToString(NativeObject, verify, ignoreCache, out var exception);
                PInvoker.HandleExceptions(exception);
                return result.AsString();
            }

            /// <summary>
            /// Verification defaults to true here, unlike ToString. The text is marshalled as
            /// UTF-8.
            /// </summary>
            public void FromString(string valueStr, bool verify = true) {
                IValue_FromString(NativeObject, valueStr, verify, out var exception);
                PInvoker.HandleExceptions(exception);
            }

            public bool IsValueCacheValid() {
                var result = IValue_IsValueCacheValid(NativeObject, out var exception);
                PInvoker.HandleExceptions(exception);
                return result;
            }

            private protected nint CastToParent() {
                // A zero pointer returns zero without calling the native cast.
                return NativeObject == nint.Zero ? nint.Zero : IValue__CastToParent(NativeObject);
            }

            ~Wrapper() {
                Dispose(false);
            }
        }
    }
}
