/*
 * Wraps a native device handle. Open passes an AccessModeSet, with control, stream and event as
 * the default. Close, IsOpen and AccessMode are plain calls whose results come straight from the
 * native side, and GetDeviceInfo wraps the returned pointer in a DeviceInfo. Each call hands the
 * native exception pointer to PInvoker.HandleExceptions before returning. Unlike the node
 * wrappers, this Wrapper derives directly from NativeObjectWrapper, stores its pointer unchanged,
 * passes false as the base's second argument, and throws in FreeNativeObject.
 */
using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
    internal interface IDevice : IDisposable
    {
        /// <summary>
        /// The default combines three flags, so Open() with no argument requests Control, Stream
        /// and Event together.
        /// </summary>
        void Open(AccessModeSet mode = AccessModeSet.Control | AccessModeSet.Stream | AccessModeSet.Event);
        void Close();
        
        bool IsOpen();

        AccessModeSet AccessMode();

        DeviceInfo GetDeviceInfo();

        internal class Wrapper : NativeObjectWrapper, IDevice 
        {
            #region DllImport

            [DllImport(PInvoker.ExternC,
                CallingConvention = CallingConvention.Cdecl)]
            private static extern void IDevice_Open(
                IntPtr self,
                AccessModeSet mode,
                out IntPtr exception);

            [DllImport(PInvoker.ExternC,
                CallingConvention = CallingConvention.Cdecl)]
            private static extern void IDevice_Close(
                IntPtr self,
                out IntPtr exception);

            [DllImport(PInvoker.ExternC,
                CallingConvention = CallingConvention.Cdecl)]
            private static extern bool IDevice_IsOpen(
                IntPtr self,
                out IntPtr exception);

            [DllImport(PInvoker.ExternC,
                CallingConvention = CallingConvention.Cdecl)]
            private static extern AccessModeSet IDevice_AccessMode(
                IntPtr self,
                out IntPtr exception);

            [DllImport(PInvoker.ExternC,
                CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr IDevice_GetDeviceInfo(
                IntPtr self,
                out IntPtr exception);
            #endregion

            #region Properties

            private IntPtr _nativeObject;

            internal IntPtr NativeObject
            {
                get => _nativeObject;
                // Storing the pointer and then assigning the CastToParent result keeps the base
                // copy equal to this one.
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
            /// Passes false as the base's second argument, where IBase.Wrapper defaults to true;
            /// the pointer then goes through the setter.
            /// </summary>
            internal Wrapper(IntPtr nativeObject) 
                : base(IntPtr.Zero, false)
            {
                NativeObject = nativeObject;
            }

            #endregion

            #region IDevice

            /// <summary>
            /// The mode reaches the native call as-is; nothing here checks the flags.
            /// </summary>
            public void Open(AccessModeSet mode = AccessModeSet.Control | AccessModeSet.Stream | AccessModeSet.Event)
            {
                IDevice_Open(
                    NativeObject,
                    mode,
                    out var exception);

                PInvoker.HandleExceptions(exception);
            }
            
            public void Close()
            {
                IDevice_Close(
                    NativeObject,
                    out var exception
                );

                PInvoker.HandleExceptions(exception);
            }
            
            public bool IsOpen()
            {
                var res = IDevice_IsOpen(
                    NativeObject,
                    out var exception
                );
                
                PInvoker.HandleExceptions(exception);
                return res;
            }
            
            public AccessModeSet AccessMode()
            {
                var result = IDevice_AccessMode(
                    NativeObject,
                    out var exception
                );
                
                PInvoker.HandleExceptions(exception);
                return result;
            }
            
            public DeviceInfo GetDeviceInfo()
            {
                var result = IDevice_GetDeviceInfo(
                    NativeObject,
                    out var exception
                );
                
                PInvoker.HandleExceptions(exception);
                // The info is wrapped with false as the second argument, whereas enumeration in
                // IDeviceFactory wraps each DeviceInfo with true.
                return new DeviceInfo(result, false);
            }

            #endregion

            #region Protected 
            
            /// <summary>
            /// Throws NotSupportedException, so this wrapper never releases the native device
            /// itself.
            /// </summary>
            private protected override void FreeNativeObject()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Returns the pointer unchanged, since this wrapper sits directly on
            /// NativeObjectWrapper with no native parent cast.
            /// </summary>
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
