/*
 * Extends the device wrapper with the stream grabber channel count and access to the device's node
 * map and its TL node map. Each call goes to a Cdecl export, with the native exception pointer
 * passed to PInvoker.HandleExceptions. The base IDevice.Wrapper pointer is kept in step through
 * IPylonDevice__CastToParent.
 */
using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native;

internal interface IPylonDevice : IDevice
{
    uint GetNumStreamGrabberChannels();
    INodeMap GetNodeMap();
    INodeMap GetTLNodeMap();

    internal class Wrapper : IDevice.Wrapper, IPylonDevice
    {
        private IntPtr _nativeObject;

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IPylonDevice_GetNumStreamGrabberChannels", CallingConvention = CallingConvention.Cdecl)]
        private extern static uint IPylonDevice_GetNumStreamGrabberChannels(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IPylonDevice_GetNodeMap", CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr IPylonDevice_GetNodeMap(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IPylonDevice_GetTLNodeMap", CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr IPylonDevice_GetTLNodeMap(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "IPylonDevice__CastToParent", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IPylonDevice__CastToParent(IntPtr self);

        internal IntPtr NativeObject
        {
            get => _nativeObject;
            set
            {
                _nativeObject = value;
                base.NativeObject = CastToParent();
            }
        }

        /// <summary>
        /// No ownership flag is accepted; the base constructor is called with only the zero
        /// pointer, and the real pointer arrives through the setter.
        /// </summary>
        internal Wrapper(IntPtr nativeObject) : base(IntPtr.Zero)
        {
            NativeObject = nativeObject;
        }

        public uint GetNumStreamGrabberChannels()
        {
            var ret = IPylonDevice_GetNumStreamGrabberChannels(NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            return ret;
        }

        /// <summary>
        /// Wraps the returned map with shouldManageNativeMemory set to false, the opposite of
        /// INodeMap.Wrapper's default, marking it as not owned by the new wrapper.
        /// </summary>
        public INodeMap GetNodeMap()
        {
            var ret = IPylonDevice_GetNodeMap(NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);

            return new INodeMap.Wrapper(ret, false);
        }

        /// <summary>
        /// Same non-owning wrapping as GetNodeMap, for the TL node map.
        /// </summary>
        public INodeMap GetTLNodeMap()
        {
            var ret = IPylonDevice_GetTLNodeMap(NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);

            return new INodeMap.Wrapper(ret, false);
        }

        /// <summary>
        /// This wrapper has no free export, so a request to free the native object throws
        /// NotSupportedException.
        /// </summary>
        private protected override void FreeNativeObject() => throw new System.NotSupportedException();

        private protected IntPtr CastToParent()
        {
            return NativeObject == IntPtr.Zero ? IntPtr.Zero : IPylonDevice__CastToParent(NativeObject);
        }

        ~Wrapper()
        {
            Dispose(false);
        }
    }
}
