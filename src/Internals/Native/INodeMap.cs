/*
 * Wraps a native node map. It supports looking up one node or all nodes, invalidating cached node
 * values, connecting to a port, polling, counting nodes and running ParseSwissKnifes. Every method
 * calls a Cdecl export with the stored pointer and passes the out exception pointer to
 * PInvoker.HandleExceptions before any result is used. Unlike INode.Wrapper, this wrapper is
 * marked as owning its native object by default and frees it through INodeMap__Free.
 * IPylonDevice.Wrapper passes false when it hands out maps.
 */
using Basler.Pylon.Internals.Native.Helpers;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Basler.Pylon.Internals.Native;

internal interface INodeMap : IDisposable
{
    void GetNodes(List<INode> nodes);
    INode? GetNode(string name);
    void InvalidateNodes();
    bool Connect(IPort port, string portName);
    bool Connect(IPort port);
    string GetDeviceName();
    void Poll(long elapsedTime);
    UInt64 GetNumNodes();
    bool ParseSwissKnifes(List<string>? errorList = null);

    internal class Wrapper : NativeObjectWrapper, INodeMap
    {
        private IntPtr _nativeObject;

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INodeMap_GetNodes", CallingConvention = CallingConvention.Cdecl)]
        private extern static void INodeMap_GetNodes(IntPtr self, out IntPtr nodes, out ulong count, out IntPtr exception);

        /// <summary>
        /// The node name is marshalled as a null-terminated UTF-8 string, as are the port name and
        /// other string inputs in this file.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INodeMap_GetNode", CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr INodeMap_GetNode(IntPtr self,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string name, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INodeMap_InvalidateNodes", CallingConvention = CallingConvention.Cdecl)]
        private extern static void INodeMap_InvalidateNodes(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INodeMap_Connect_1", CallingConvention = CallingConvention.Cdecl)]
        private extern static bool INodeMap_Connect(IntPtr self, IntPtr port,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string portName, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INodeMap_Connect_2", CallingConvention = CallingConvention.Cdecl)]
        private extern static bool INodeMap_Connect(IntPtr self, IntPtr pPort, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INodeMap_GetDeviceName", CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr INodeMap_GetDeviceName(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INodeMap_Poll", CallingConvention = CallingConvention.Cdecl)]
        private extern static void INodeMap_Poll(IntPtr self, long elapsedTime, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INodeMap_GetNumNodes", CallingConvention = CallingConvention.Cdecl)]
        private extern static ulong INodeMap_GetNumNodes(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INodeMap_ParseSwissKnifes", CallingConvention = CallingConvention.Cdecl)]
        private extern static bool INodeMap_ParseSwissKnifes(IntPtr self, out IntPtr errorList, out ulong count, Boolean produceErrorList, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INodeMap__Free", CallingConvention = CallingConvention.Cdecl)]
        private extern static void INodeMap__Free(IntPtr self);

        /// <summary>
        /// CastToParent returns the pointer unchanged for this type, so _nativeObject and
        /// base.NativeObject always hold the same value.
        /// </summary>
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
        /// shouldManageNativeMemory defaults to true here, the opposite of node wrappers. Pass
        /// false for maps whose native object belongs to something else.
        /// </summary>
        internal Wrapper(IntPtr nativeObject, bool shouldManageNativeMemory = true) : base(IntPtr.Zero, shouldManageNativeMemory)
        {
            NativeObject = nativeObject;
        }

        /// <summary>
        /// Appends to the caller's list instead of replacing it, so existing entries stay. Each
        /// native node pointer becomes a non-owning INode.Wrapper.
        /// </summary>
        public void GetNodes(List<INode> nodes)
        {
            INodeMap_GetNodes(NativeObject, out IntPtr arrayPtr, out var count, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            nodes.AddRange(arrayPtr.AsArrayOfObjects(count, ptr => new INode.Wrapper(ptr), NativeArray.FreeNodeArray));
        }

        /// <summary>
        /// A zero pointer from the lookup means no node of that name and is turned into null, so
        /// callers must check the result.
        /// </summary>
        public INode? GetNode(string name)
        {
            var ret = INodeMap_GetNode(NativeObject, name, out IntPtr exception);
            PInvoker.HandleExceptions(exception);

            return (ret != IntPtr.Zero) ? new INode.Wrapper(ret) : null;
        }

        public void InvalidateNodes()
        {
            INodeMap_InvalidateNodes(NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
        }

        /// <summary>
        /// port must be an IPort.Wrapper. For any other IPort, the as-cast yields null and reading
        /// NativeObject throws NullReferenceException before the native call is made.
        /// </summary>
        public bool Connect(IPort port, string portName)
        {
            var ret = INodeMap_Connect(NativeObject, (port as IPort.Wrapper)!.NativeObject, portName, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            return ret;
        }

        public bool Connect(IPort port)
        {
            var ret = INodeMap_Connect(NativeObject, (port as IPort.Wrapper)!.NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            return ret;
        }

        /// <summary>
        /// The returned pointer is converted by the AsString helper, so no buffer is allocated on
        /// this side, unlike the node string getters.
        /// </summary>
        public string GetDeviceName()
        {
            var ret = INodeMap_GetDeviceName(NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);

            return ret.AsString();
        }

        public void Poll(long elapsedTime)
        {
            INodeMap_Poll(NativeObject, elapsedTime, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
        }

        public ulong GetNumNodes()
        {
            var ret = INodeMap_GetNumNodes(NativeObject, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            return ret;
        }

        /// <summary>
        /// Native error texts are requested only when errorList is non-null. With a list, the
        /// returned strings are appended to it; without one, the returned pointer and count are not
        /// read. Either way the method returns the native parse result.
        /// </summary>
        public bool ParseSwissKnifes(List<string>? errorList = null)
        {
            var ret = INodeMap_ParseSwissKnifes(NativeObject, out IntPtr ptr, out ulong count, errorList != null, out IntPtr exception);
            PInvoker.HandleExceptions(exception);
            if (errorList != null) errorList.AddRange(ptr.AsArrayOfStrings(count));
            return ret;
        }

        /// <summary>
        /// Frees the map, then clears NativeObject. Through the setter this also zeroes the base
        /// pointer, so the freed address is not used by later calls.
        /// </summary>
        private protected override void FreeNativeObject()
        {
            INodeMap__Free(NativeObject);
            NativeObject = IntPtr.Zero;
        }

        private protected IntPtr CastToParent()
        {
            return NativeObject;
        }

        ~Wrapper()
        {
            Dispose(false);
        }
    }
}
