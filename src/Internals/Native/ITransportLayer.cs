/*
 * Wraps a native transport-layer object behind a managed interface. Each method passes the stored
 * pointer to a Basler.Pylon.ExternC export, receives an exception pointer and hands it to
 * PInvoker.HandleExceptions before using the result. Returned pointers are wrapped in managed
 * objects. Setting NativeObject also computes the parent-class pointer through a native cast and
 * stores it in the IDeviceFactory base wrapper, so inherited factory calls reach the same native
 * object.
 */
using Basler.Pylon.Internals.Native.Helpers;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Basler.Pylon.Internals.Native {
    internal interface ITransportLayer : IDeviceFactory {
        TlInfo GetTlInfo();
        DeviceInfo CreateDeviceInfo();
        INodeMap GetNodeMap();
        int EnumerateInterfaces(List<InterfaceInfo> list, bool addToList = false);
        IInterface CreateInterface(InterfaceInfo interfaceInfo);
        void DestroyInterface(IInterface pInterface);

        internal class Wrapper : IDeviceFactory.Wrapper, ITransportLayer {
            /// <summary>
            /// Holds the transport-layer pointer itself; the base class keeps the separately cast
            /// parent pointer.
            /// </summary>
            private nint _nativeObject;

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern nint ITransportLayer_GetTlInfo(nint self, out nint exception);

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern nint ITransportLayer_CreateDeviceInfo(nint self, out nint exception);

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern nint ITransportLayer_GetNodeMap(nint self, out nint exception);

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern int ITransportLayer_EnumerateInterfaces(nint self, out nint list, out ulong count, out nint exception);

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern nint ITransportLayer_CreateInterface(nint self, nint interfaceInfo, out nint exception);

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern void ITransportLayer_DestroyInterface(nint self, nint pInterface, out nint exception);

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern nint ITransportLayer__CastToParent(nint self);

            [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
            private static extern nint ITransportLayer__DynamictCast(nint self, [MarshalAs(UnmanagedType.LPUTF8Str)] string toType, out nint exception);

            internal nint NativeObject {
                get => _nativeObject;
                // The field must be assigned before CastToParent runs, because CastToParent reads
                // NativeObject. In the other order, the base would receive the cast of the old
                // pointer.
                set {
                    _nativeObject = value;
                    base.NativeObject = CastToParent();
                }
            }

            /// <summary>
            /// The base starts with zero, and the setter then replaces it with the parent cast. If
            /// nativeObject is zero, the base stays zero and no native call is made.
            /// </summary>
            internal Wrapper(nint nativeObject) : base(nint.Zero) {
                NativeObject = nativeObject;
            }

            public TlInfo GetTlInfo() {
                nint result = ITransportLayer_GetTlInfo(NativeObject, out var exception);
                PInvoker.HandleExceptions(exception);
                return new TlInfo(result, true);
            }

            public DeviceInfo CreateDeviceInfo() {
                nint result = ITransportLayer_CreateDeviceInfo(NativeObject, out var exception);
                PInvoker.HandleExceptions(exception);
                return new DeviceInfo(result, true);
            }

            public INodeMap GetNodeMap() {
                nint result = ITransportLayer_GetNodeMap(NativeObject, out var exception);
                PInvoker.HandleExceptions(exception);
                // Unlike TlInfo and DeviceInfo above, the node map wrapper is constructed with
                // false as its second argument.
                return new INodeMap.Wrapper(result, false);
            }

            /// <summary>
            /// The return value is the native call's own int result, not the number of list
            /// entries.
            /// </summary>
            public int EnumerateInterfaces(List<InterfaceInfo> list, bool addToList = false) {
                var result = ITransportLayer_EnumerateInterfaces(NativeObject, out var plist, out var count, out var exception);
                PInvoker.HandleExceptions(exception);
                // The clear happens only after HandleExceptions, so a native failure leaves the
                // caller's list untouched. For example, with 2 entries and 3 native interfaces,
                // the list ends with 3 entries, or with 5 when addToList is true.
                if (!addToList) {
                    list.Clear();
                }
                // Each element pointer becomes InterfaceInfo(p, true).
                // NativeArray.FreeInterfaceInfoArray is passed to the helper together with the
                // array pointer and count.
                list.AddRange(plist.AsArrayOfObjects<InterfaceInfo>(count, p => new InterfaceInfo(p, true), NativeArray.FreeInterfaceInfoArray));
                return result;
            }

            public IInterface CreateInterface(InterfaceInfo interfaceInfo) {
                // A null interfaceInfo throws NullReferenceException here, before any native call.
                var pInter = ITransportLayer_CreateInterface(NativeObject, interfaceInfo.NativeObject, out var exception);
                PInvoker.HandleExceptions(exception);
                return new IInterface.Wrapper(pInter);
            }

            public void DestroyInterface(IInterface @interface) {
                // The as cast yields null for any IInterface that is not an IInterface.Wrapper,
                // and reading NativeObject then throws NullReferenceException before the native
                // call.
                ITransportLayer_DestroyInterface(NativeObject, (@interface as IInterface.Wrapper).NativeObject, out var exception);
                PInvoker.HandleExceptions(exception);
            }

            /// <summary>
            /// Freeing through this wrapper is rejected; transport layers are released through
            /// TlFactory.ReleaseTl instead.
            /// </summary>
            private protected override void FreeNativeObject() {
                throw new System.NotSupportedException();
            }

            private protected nint CastToParent() {
                // The zero guard avoids calling the native cast with a null pointer; zero maps to
                // zero.
                return NativeObject == nint.Zero ? nint.Zero : ITransportLayer__CastToParent(NativeObject);
            }

            private protected override nint DynamicCastNative(string toType) {
                // The type name is marshalled as a UTF-8 string, and the exception is checked
                // before the cast pointer is returned.
                nint result = ITransportLayer__DynamictCast(NativeObject, toType, out var exception);
                PInvoker.HandleExceptions(exception);
                return result;
            }

            ~Wrapper() {
                // Runs only when Dispose was not called, passing false so that only native cleanup
                // is attempted.
                Dispose(false);
            }
        }
    }
}
