/*
 * Exposes a native node from the Basler.Pylon.ExternC library to managed code through the INode
 * interface and its nested Wrapper class. Each wrapper method calls a Cdecl export with the stored
 * node pointer, passes the out exception pointer to PInvoker.HandleExceptions, and only then uses
 * or returns the native result. The string getters make two calls: one to learn the size, then one
 * to fill a temporary unmanaged buffer. The node-list getters turn a native pointer array into
 * INode wrappers. Setting NativeObject also updates the base class pointer by running the value
 * through INode__CastToParent.
 */
using Basler.Pylon.Internals.Native.Helpers;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Basler.Pylon.Internals.Native;

/// <summary>
/// Contract for a node: caching mode, name and help texts, visibility, type, namespace, feature
/// status, and the dependent, property and child node lists. It extends IDisposable.
/// </summary>
internal interface INode : System.IDisposable
{
    NodeCachingModeModes GetCachingMode();
    void SetCachingMode(NodeCachingModeModes cachingMode);
    string GetName(bool fullQualified);
    string GetDescription();
    string GetToolTip();
    void GetVisibilityMask(out UInt16 pVisibilityMask);
    NodeType GetNodeType();
    IEnumerable<INode> GetDependents();
    IEnumerable<INode> GetProperties();
    IEnumerable<INode> GetChildren();
    NodeNameSpaceModes GetNameSpace();
    bool IsVisibleOn(NodeVisibility pVisivility);
    bool IsFeature();
    void GetFeatureLevel(out UInt16 pFeatureLevel);
    bool IsImplemented();
    /// <summary>
    /// Implements INode by forwarding each call to the native export for the pointer in
    /// _nativeObject. The base NativeObjectWrapper holds a separate pointer that CastToParent
    /// derives from it.
    /// </summary>
    internal class Wrapper : NativeObjectWrapper, INode
    {
        /// <summary>
        /// The node pointer as it was handed in. Every native call uses it, while the base class
        /// holds the parent-cast form.
        /// </summary>
        private IntPtr _nativeObject;

        /// <summary>
        /// Every import takes self first and reports native failures through a trailing out
        /// exception pointer rather than through its return value.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_GetCachingMode", CallingConvention = CallingConvention.Cdecl)]
        private extern static NodeCachingModeModes INode_GetCachingMode(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_SetCachingMode", CallingConvention = CallingConvention.Cdecl)]
        private extern static void INode_SetCachingMode(IntPtr self, NodeCachingModeModes cachingMode, out IntPtr exception);

        /// <summary>
        /// The three string exports take a caller buffer and its size. Called with a zero pointer
        /// and size 0, they serve as the size query in the two-step reads below.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_GetName_1", CallingConvention = CallingConvention.Cdecl)]
        private extern static void INode_GetName(IntPtr self, Boolean fullQualified, IntPtr buffer, ulong bufferSize, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_GetDescription_1", CallingConvention = CallingConvention.Cdecl)]
        private extern static void INode_GetDescription(IntPtr self, IntPtr buffer, ulong bufferSize, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_GetToolTip_1", CallingConvention = CallingConvention.Cdecl)]
        private extern static void INode_GetToolTip(IntPtr self, IntPtr buffer, ulong bufferSize, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_GetVisibilityMask", CallingConvention = CallingConvention.Cdecl)]
        private extern static void INode_GetVisibilityMask(IntPtr self, out UInt16 pVisibilityMask, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_GetNodeType", CallingConvention = CallingConvention.Cdecl)]
        private extern static NodeType INode_GetNodeType(IntPtr self, out IntPtr exception);

        /// <summary>
        /// The list exports return a native array pointer plus an element count. The managed side
        /// wraps the elements and supplies a NativeArray free function for the array.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_GetDependents", CallingConvention = CallingConvention.Cdecl)]
        private extern static void INode_GetDependents(IntPtr self, out IntPtr pDependents, out ulong count, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_GetProperties", CallingConvention = CallingConvention.Cdecl)]
        private extern static void INode_GetProperties(IntPtr self, out IntPtr pProperties, out ulong count, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_GetChildren", CallingConvention = CallingConvention.Cdecl)]
        private extern static void INode_GetChildren(IntPtr self, out IntPtr pChildren, out ulong count, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_GetNameSpace", CallingConvention = CallingConvention.Cdecl)]
        private extern static NodeNameSpaceModes INode_GetNameSpace(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_IsVisibleOn", CallingConvention = CallingConvention.Cdecl)]
        private extern static Boolean INode_IsVisibleOn(IntPtr self, NodeVisibility pVisivility, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_IsFeature", CallingConvention = CallingConvention.Cdecl)]
        private extern static bool INode_IsFeature(IntPtr self, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_GetFeatureLevel", CallingConvention = CallingConvention.Cdecl)]
        private extern static void INode_GetFeatureLevel(IntPtr self, out UInt16 pFeatureLevel, out IntPtr exception);

        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode_IsImplemented", CallingConvention = CallingConvention.Cdecl)]
        private extern static bool INode_IsImplemented(IntPtr self, out IntPtr exception);

        /// <summary>
        /// Converts the node pointer to the form the base class stores. Unlike the other imports,
        /// it has no exception out parameter.
        /// </summary>
        [DllImport("Basler.Pylon.ExternC", EntryPoint = "INode__CastToParent", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr INode__CastToParent(IntPtr self);

        /// <summary>
        /// The setter stores _nativeObject first because CastToParent reads it, then refreshes
        /// base.NativeObject. This keeps both pointers describing the same native node, and lets
        /// both become zero together.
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
        /// The base receives IntPtr.Zero because the parent-cast pointer can only be computed after
        /// the NativeObject setter has stored _nativeObject. shouldManageNativeMemory defaults to
        /// false, so node wrappers built from lists or lookups do not claim ownership of the native
        /// node.
        /// </summary>
        internal Wrapper(IntPtr nativeObject, bool shouldManageNativeMemory = false) : base(IntPtr.Zero, shouldManageNativeMemory)
        {
            NativeObject = nativeObject;
        }

        public NodeCachingModeModes GetCachingMode()
        {
            var ret = INode_GetCachingMode(NativeObject, out IntPtr x);
            PInvoker.HandleExceptions(x);
            return ret;
        }

        public void SetCachingMode(NodeCachingModeModes cachingMode)
        {
            INode_SetCachingMode(NativeObject, cachingMode, out IntPtr x);
            PInvoker.HandleExceptions(x);
        }

        /// <summary>
        /// Two-step read: the first call, with no buffer and size 0, yields the size; an unmanaged
        /// buffer of that many bytes is then allocated and the second call fills it. The result is
        /// decoded as a null-terminated UTF-8 string. fullQualified goes to both calls, so the size
        /// and the text refer to the same form of the name.
        /// </summary>
        public string GetName(bool fullQualified)
        {
            INode_GetName(NativeObject, fullQualified, IntPtr.Zero, 0, out IntPtr x);
            PInvoker.HandleExceptions(x);

            // The buffer is allocated before try, so finally only ever frees a buffer that exists.
            // If allocation throws, there is nothing to free.
            var buffer = Marshal.AllocHGlobal((int)x);
            try
            {
                INode_GetName(NativeObject, fullQualified, buffer, (ulong)x, out x);
                PInvoker.HandleExceptions(x);

                var text = Marshal.PtrToStringUTF8(buffer);
                return text;
            }
            finally
            {
                // Runs both on success and when the fill call or its exception check fails, so the
                // unmanaged buffer is released on every path out of the method.
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Same size-then-fill sequence as GetName, without the qualification flag.
        /// </summary>
        public string GetDescription()
        {
            INode_GetDescription(NativeObject, IntPtr.Zero, 0, out IntPtr x);
            PInvoker.HandleExceptions(x);

            var buffer = Marshal.AllocHGlobal((int)x);
            try
            {
                INode_GetDescription(NativeObject, buffer, (ulong)x, out x);
                PInvoker.HandleExceptions(x);

                var text = Marshal.PtrToStringUTF8(buffer);
                return text;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public string GetToolTip()
        {
            INode_GetToolTip(NativeObject, IntPtr.Zero, 0, out IntPtr x);
            PInvoker.HandleExceptions(x);

            var buffer = Marshal.AllocHGlobal((int)x);
            try
            {
                INode_GetToolTip(NativeObject, buffer, (ulong)x, out x);
                PInvoker.HandleExceptions(x);

                var text = Marshal.PtrToStringUTF8(buffer);
                return text;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public void GetVisibilityMask(out ushort pVisibilityMask)
        {
            INode_GetVisibilityMask(NativeObject, out pVisibilityMask, out IntPtr x);
            PInvoker.HandleExceptions(x);
        }

        public NodeType GetNodeType()
        {
            var ret = INode_GetNodeType(NativeObject, out IntPtr x);
            PInvoker.HandleExceptions(x);
            return ret;
        }

        /// <summary>
        /// The native error is checked before the array is touched. Each element pointer becomes a
        /// non-owning INode.Wrapper, and NativeArray.FreeNodeArray is supplied to release the
        /// native array.
        /// </summary>
        public IEnumerable<INode> GetDependents()
        {
            INode_GetDependents(NativeObject, out var arrayPtr, out var count, out IntPtr x);
            PInvoker.HandleExceptions(x);

            return arrayPtr.AsArrayOfObjects(count, ptr => new INode.Wrapper(ptr), NativeArray.FreeNodeArray);
        }

        /// <summary>
        /// Same array-to-wrapper pattern as GetDependents, applied to the node's property nodes.
        /// </summary>
        public IEnumerable<INode> GetProperties()
        {
            INode_GetProperties(NativeObject, out var arrayPtr, out var count, out IntPtr x);
            PInvoker.HandleExceptions(x);

            return arrayPtr.AsArrayOfObjects(count, ptr => new INode.Wrapper(ptr), NativeArray.FreeNodeArray);
        }

        public IEnumerable<INode> GetChildren()
        {
            INode_GetChildren(NativeObject, out var arrayPtr, out var count, out IntPtr x);
            PInvoker.HandleExceptions(x);

            return arrayPtr.AsArrayOfObjects(count, ptr => new INode.Wrapper(ptr), NativeArray.FreeNodeArray);
        }
        public NodeNameSpaceModes GetNameSpace()
        {
            var ret = INode_GetNameSpace(NativeObject, out IntPtr x);
            PInvoker.HandleExceptions(x);
            return ret;
        }

        public bool IsVisibleOn(NodeVisibility pVisivility)
        {
            var ret = INode_IsVisibleOn(NativeObject, pVisivility, out IntPtr x);
            PInvoker.HandleExceptions(x);
            return ret;
        }

        public bool IsFeature()
        {
            var ret = INode_IsFeature(NativeObject, out IntPtr x);
            PInvoker.HandleExceptions(x);
            return ret;
        }

        public void GetFeatureLevel(out ushort pFeatureLevel)
        {
            INode_GetFeatureLevel(NativeObject, out pFeatureLevel, out IntPtr x);
            PInvoker.HandleExceptions(x);
        }

        public bool IsImplemented()
        {
            var ret = INode_IsImplemented(NativeObject, out IntPtr x);
            PInvoker.HandleExceptions(x);
            return ret;
        }

        /// <summary>
        /// There is no free export for nodes here, so a request to free the native object throws
        /// NotSupportedException instead of releasing it.
        /// </summary>
        private protected override void FreeNativeObject() => throw new System.NotSupportedException();

        /// <summary>
        /// Returns zero for a zero pointer without calling the export, so clearing the pointer
        /// never reaches native code.
        /// </summary>
        private protected IntPtr CastToParent()
        {
            return NativeObject == IntPtr.Zero ? IntPtr.Zero : INode__CastToParent(NativeObject);
        }

        /// <summary>
        /// The finalizer calls Dispose(false), the disposing-false branch of the base class's
        /// dispose pattern.
        /// </summary>
        ~Wrapper()
        {
            Dispose(false);
        }
    }
}
