/*
 * Wraps a native device factory that enumerates devices, creates and destroys IPylonDevice
 * wrappers, and checks device accessibility. Overloads sharing a native name are bound to separate
 * exports through the EntryPoint suffixes _1, _2 and _3. Every method passes the factory pointer
 * and any DeviceInfo pointers to the native call and hands the returned exception pointer to
 * PInvoker.HandleExceptions. Only then does it build managed results: DeviceInfo objects from
 * native arrays for enumeration, IPylonDevice.Wrapper objects for creation. DestroyDevice needs an
 * IPylonDevice.Wrapper because only its native pointer can be passed back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native.Helpers;


namespace Basler.Pylon.Internals.Native
{
    internal interface IDeviceFactory : IDisposable
    {
        int EnumerateDevices(List<DeviceInfo> list, bool addToList = false);

        int EnumerateDevices(List<DeviceInfo> list, List<DeviceInfo> filter, bool addToList = false);

        IPylonDevice CreateDevice(DeviceInfo di);

        IPylonDevice CreateFirstDevice(DeviceInfo di = null);

        IPylonDevice CreateDevice(DeviceInfo di, IEnumerable<string> injectedXmlStrings);

        IPylonDevice CreateFirstDevice(DeviceInfo di, IEnumerable<string> injectedXmlStrings);

        [Obsolete]
        IPylonDevice CreateDevice(string fullName);

        void DestroyDevice(IPylonDevice device);

        bool IsDeviceAccessible(DeviceInfo deviceInfo,
            AccessModeSet mode = AccessModeSet.Control,
            Optional<DeviceAccessibilityInfo> accessibilityInfo = null);

        internal class Wrapper : NativeObjectWrapper, IDeviceFactory
        {
            #region DllImport
            
            [DllImport(PInvoker.ExternC, EntryPoint = "IDeviceFactory_EnumerateDevices_1",
                CallingConvention = CallingConvention.Cdecl)]
            private static extern int IDeviceFactory_EnumerateDevices(
                IntPtr self,
                out IntPtr list,
                out UInt64 count,
                out IntPtr exception);

            /// <summary>
            /// The filter goes in as an array of native DeviceInfo pointers, with its length as a
            /// signed 64-bit value.
            /// </summary>
            [DllImport(PInvoker.ExternC, EntryPoint = "IDeviceFactory_EnumerateDevices_2",
                CallingConvention = CallingConvention.Cdecl)]
            private static extern int IDeviceFactory_EnumerateDevices(
                IntPtr self,
                out IntPtr list,
                out UInt64 count,
                IntPtr[] filter,
                Int64 filterCount,
                out IntPtr exception);

            [DllImport(PInvoker.ExternC, EntryPoint = "IDeviceFactory_CreateDevice_1",
                CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr IDeviceFactory_CreateDevice(
                IntPtr self,
                IntPtr di,
                out IntPtr exception);

            [DllImport(PInvoker.ExternC, EntryPoint = "IDeviceFactory_CreateFirstDevice_1",
                CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr IDeviceFactory_CreateFirstDevice(
                IntPtr self,
                IntPtr di,
                out IntPtr exception);

            /// <summary>
            /// SizeParamIndex = 3 names injectedXmlStringsCount as the array's length (self is 0,
            /// di is 1, the array is 2), and each string is marshalled as UTF-8.
            /// </summary>
            [DllImport(PInvoker.ExternC, EntryPoint = "IDeviceFactory_CreateDevice_2",
                CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr IDeviceFactory_CreateDevice(
                IntPtr self,
                IntPtr di,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPUTF8Str, SizeParamIndex = 3)]
                string[] injectedXmlStrings,
                Int64 injectedXmlStringsCount,
                out IntPtr exception);

            [DllImport(PInvoker.ExternC, EntryPoint = "IDeviceFactory_CreateFirstDevice_2",
                CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr IDeviceFactory_CreateFirstDevice(
                IntPtr self,
                IntPtr di,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPUTF8Str, SizeParamIndex = 3)]
                string[] injectedXmlStrings,
                Int64 injectedXmlStringsCount,
                out IntPtr exception);

            /// <summary>
            /// The full name is passed as a UTF-8 string; no DeviceInfo is involved.
            /// </summary>
            [DllImport(PInvoker.ExternC, EntryPoint = "IDeviceFactory_CreateDevice_3",
                CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr IDeviceFactory_CreateDevice(
                IntPtr self,
                [MarshalAs(UnmanagedType.LPUTF8Str)] string fullName,
                out IntPtr exception);

            [DllImport(PInvoker.ExternC, 
                CallingConvention = CallingConvention.Cdecl)]
            private static extern void IDeviceFactory_DestroyDevice(
                IntPtr self,
                IntPtr device,
                out IntPtr exception);

            /// <summary>
            /// The DeviceAccessibilityInfo struct comes back through an out parameter alongside the
            /// bool result.
            /// </summary>
            [DllImport(PInvoker.ExternC,
                CallingConvention = CallingConvention.Cdecl)]
            private static extern bool IDeviceFactory_IsDeviceAccessible(
                IntPtr self,
                IntPtr deviceInfo,
                AccessModeSet mode,
                out DeviceAccessibilityInfo accessibilityInfo,
                out IntPtr exception);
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
            /// Like IDevice.Wrapper, this passes false as the base's second argument, and the
            /// setter stores the pointer unchanged.
            /// </summary>
            internal Wrapper(IntPtr nativeObject)
                : base(IntPtr.Zero, false)
            {
                NativeObject = nativeObject;
            }
            #endregion
   
            #region IDeviceFactory

            public int EnumerateDevices(List<DeviceInfo> list, bool addToList = false)
            {
                var result = IDeviceFactory_EnumerateDevices(
                    NativeObject,
                    out var nativeArray, out var size,
                    out var exception
                );
                PInvoker.HandleExceptions(exception);

                // The list keeps its old entries until the native call has returned and exceptions
                // were handled. For example, a list holding 2 entries with 3 devices found ends
                // with 3 entries when addToList is false and 5 when it is true.
                if (!addToList)
                    list.Clear();

                // Each element becomes DeviceInfo(p, true), and NativeArray.FreeDeviceInfoArray is
                // passed to the conversion along with size. A null list fails only at Clear or
                // AddRange, after the native enumeration has already run.
                list.AddRange(nativeArray.AsArrayOfObjects<DeviceInfo>(size,
                    p => new DeviceInfo(p, true), NativeArray.FreeDeviceInfoArray));

                // The native int is returned unchanged and is not compared with the number of
                // entries added.
                return result;
            }

            public int EnumerateDevices(List<DeviceInfo> list, List<DeviceInfo> filter, bool addToList = false)
            {
                // A null filter makes Select throw ArgumentNullException; an empty filter sends a
                // zero-length array and a count of 0.
                var result = IDeviceFactory_EnumerateDevices(
                    NativeObject, out var nativeArray,
                    out var size, filter.Select(f => f.NativeObject).ToArray(), filter.Count,
                    out var exception);
                PInvoker.HandleExceptions(exception);

                if (!addToList)
                    list.Clear();

                list.AddRange(nativeArray.AsArrayOfObjects<DeviceInfo>(size,
                    p => new DeviceInfo(p, true), NativeArray.FreeDeviceInfoArray));

                return result;
            }

            public IPylonDevice CreateDevice(DeviceInfo di)
            {
                // di must not be null, because di.NativeObject is read before the native call.
                var result = IDeviceFactory_CreateDevice(
                    NativeObject,
                    di.NativeObject,
                    out var exception
                );
                PInvoker.HandleExceptions(exception);

                // Each creation method wraps the returned pointer in a new IPylonDevice.Wrapper,
                // the exact type DestroyDevice accepts.
                return new IPylonDevice.Wrapper(result);
            }

            public IPylonDevice CreateFirstDevice(DeviceInfo di = null)
            {
                // A null di becomes IntPtr.Zero, so CreateFirstDevice() with no argument passes no
                // DeviceInfo to the native side.
                var result = IDeviceFactory_CreateFirstDevice(
                    NativeObject,
                    di?.NativeObject ?? IntPtr.Zero,
                    out var exception
                );
                PInvoker.HandleExceptions(exception);

                return new IPylonDevice.Wrapper(result);
            }

            public IPylonDevice CreateDevice(DeviceInfo di, IEnumerable<string> injectedXmlStrings)
            {
                // The sequence is enumerated twice, by ToArray and by Count(), and the count goes
                // in as a 64-bit value. A null sequence throws ArgumentNullException before any
                // native call.
                var result = IDeviceFactory_CreateDevice(
                    NativeObject,
                    di.NativeObject,
                    injectedXmlStrings.ToArray(), injectedXmlStrings.Count(),
                    out var exception
                );
                PInvoker.HandleExceptions(exception);

                return new IPylonDevice.Wrapper(result);
            }

            public IPylonDevice CreateFirstDevice(DeviceInfo di, IEnumerable<string> injectedXmlStrings)
            {
                // Unlike the one-argument overload, di is dereferenced directly here, so a null di
                // throws NullReferenceException rather than becoming IntPtr.Zero.
                var result = IDeviceFactory_CreateFirstDevice(
                    NativeObject,
                    di.NativeObject,
                    injectedXmlStrings.ToArray(), injectedXmlStrings.Count(),
                    out var exception
                );
                PInvoker.HandleExceptions(exception);

                return new IPylonDevice.Wrapper(result);
            }
            
            [Obsolete]
            public IPylonDevice CreateDevice(string fullName)
            {
                // Looks the device up by full name instead of by a DeviceInfo pointer.
                var result = IDeviceFactory_CreateDevice(
                    NativeObject,
                    fullName,
                    out var exception
                );

                PInvoker.HandleExceptions(exception);

                return new IPylonDevice.Wrapper(result);
            }


            public void DestroyDevice(IPylonDevice device)
            {
                // The as cast yields null for null or for any other IPylonDevice implementation,
                // and the ! operator has no run-time effect, so either case throws
                // NullReferenceException before the native call.
                IDeviceFactory_DestroyDevice(
                    NativeObject,
                    (device as IPylonDevice.Wrapper)!.NativeObject,
                    out var exception
                );

                PInvoker.HandleExceptions(exception);
            }

            #endregion

            /// <summary>
            /// Determines if the device factory can control a device with the given device ID.
            /// </summary>
            /// <param name="deviceInfo">Device information object retrieved via calling <see cref="EnumerateDevices(List{DeviceInfo}, bool)"/></param>
            /// <param name="mode">Optional check for the availability of a specific device access mode</param>
            /// <param name="accessibilityInfo">optional <see cref="DeviceAccessibilityInfo"/></param>
            /// <returns>true if device can be accessed</returns>
            public bool IsDeviceAccessible(DeviceInfo deviceInfo,
                AccessModeSet mode = AccessModeSet.Control,
                Optional<DeviceAccessibilityInfo> accessibilityInfo = null)
            {
                var result = IDeviceFactory_IsDeviceAccessible(
                    NativeObject,
                    deviceInfo.NativeObject,
                    mode,
                    out var accInfo,
                    out var exception
                );
                PInvoker.HandleExceptions(exception);
                // The struct reaches the caller's Optional through SafeSetValue after
                // HandleExceptions has run, whatever the bool result is.
                accessibilityInfo.SafeSetValue(accInfo);

                return result;
            }

            #region Protected
            
            /// <summary>
            /// Throws NotSupportedException instead of freeing the factory.
            /// </summary>
            private protected override void FreeNativeObject()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// There is no parent cast here; the base receives the same pointer.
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
