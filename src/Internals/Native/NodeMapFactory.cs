/*
 * Builds node maps from a camera description held in native code. A factory is created empty, from
 * a file of a given content type, or from an XML string. Its native handle then feeds
 * ExtractSubtree, CreateNodeMap and the schema query. Each native call reports failure through an
 * out error pointer, which goes to HandleExceptions before any result is wrapped. Results that are
 * native objects come back in new wrappers, and FreeNativeObject releases the factory itself.
 */
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native;

internal class NodeMapFactory : NativeObjectWrapper, IDisposable
{
    private IntPtr _nativeObject;

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CNodeMapFactory__New_1", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CNodeMapFactory__New();

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CNodeMapFactory__New_3", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CNodeMapFactory__New(ContentType fileType, [MarshalAs(UnmanagedType.LPUTF8Str)] string filename, CacheUsage cacheUsage, bool suppressStringsOnLoad);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CNodeMapFactory__New_5", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CNodeMapFactory__New([MarshalAs(UnmanagedType.LPUTF8Str)] string xmlData, CacheUsage cacheUsage, bool suppressStringsOnLoad);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CNodeMapFactory_ExtractSubtree", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CNodeMapFactory_ExtractSubtree(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string subTreeRootNodeName, bool doRenameToRoot, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CNodeMapFactory_CreateNodeMap_1", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CNodeMapFactory_CreateNodeMap(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string deviceName, bool doReleaseCameraDescriptionFileData, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CNodeMapFactory_GetSupportedSchemaVersions", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CNodeMapFactory_GetSupportedSchemaVersions(IntPtr self, out IntPtr schemaVersions, out ulong count, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CNodeMapFactory__Free", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CNodeMapFactory__Free(IntPtr self);

    /// <summary>
    /// The setter keeps the subclass field and the base class pointer in step. Here CastToParent
    /// returns the same pointer, so both hold one value.
    /// </summary>
    internal IntPtr NativeObject
    {
        get => this._nativeObject;
        set
        {
            this._nativeObject = value;
            base.NativeObject = this.CastToParent();
        }
    }

    /// <summary>
    /// Wraps an existing handle: the base starts at zero and the property setter then fills both
    /// pointers. shouldManageNativeMemory is passed straight to the base class.
    /// </summary>
    internal NodeMapFactory(IntPtr nativeObject, bool shouldManageNativeMemory = true)
        : base(IntPtr.Zero, shouldManageNativeMemory)
    {
        this.NativeObject = nativeObject;
    }

    public NodeMapFactory()
    {
        this.NativeObject = CNodeMapFactory__New();
    }

    public NodeMapFactory(ContentType fileType, string filename, CacheUsage cacheUsage = CacheUsage.Automatic, bool suppressStringsOnLoad = false)
    {
        this.NativeObject = CNodeMapFactory__New(fileType, filename, cacheUsage, suppressStringsOnLoad);
    }

    public NodeMapFactory(string xmlData, CacheUsage cacheUsage = CacheUsage.Automatic, bool suppressStringsOnLoad = false)
    {
        this.NativeObject = CNodeMapFactory__New(xmlData, cacheUsage, suppressStringsOnLoad);
    }

    /// <summary>
    /// Returns a second factory around a new native handle for the subtree rooted at the named
    /// node. It gets the default ownership flag, so it is a separate object to dispose from this
    /// one.
    /// </summary>
    public NodeMapFactory ExtractSubtree(string subTreeRootNodeName, bool doRenameToRoot = false)
    {
        var nativeObject = CNodeMapFactory_ExtractSubtree(this.NativeObject, subTreeRootNodeName, doRenameToRoot, out var exception);
        HandleExceptions(exception);
        return new NodeMapFactory(nativeObject);
    }

    /// <summary>
    /// The node map wrapper is created with its ownership flag set to true, and deviceName defaults
    /// to Device when the caller gives none.
    /// </summary>
    public INodeMap CreateNodeMap(string deviceName = "Device", bool doReleaseCameraDescriptionFileData = true)
    {
        var nativeObject = CNodeMapFactory_CreateNodeMap(this.NativeObject, deviceName, doReleaseCameraDescriptionFileData, out var exception);
        HandleExceptions(exception);
        return new INodeMap.Wrapper(nativeObject, true);
    }

    /// <summary>
    /// Appends to the caller's list without clearing it, so calling twice on one list adds the
    /// versions twice. The native side returns an array pointer and a count, which AsArrayOfStrings
    /// turns into strings.
    /// </summary>
    public void GetSupportedSchemaVersions(List<string> schemaVersions)
    {
        CNodeMapFactory_GetSupportedSchemaVersions(this.NativeObject, out var arrayOfStringsPointer, out var count, out var exception);
        HandleExceptions(exception);
        schemaVersions.AddRange(arrayOfStringsPointer.AsArrayOfStrings(count));
    }

    private protected override void FreeNativeObject()
    {
        CNodeMapFactory__Free(this.NativeObject);
        this.NativeObject = IntPtr.Zero;
    }

    private protected IntPtr CastToParent()
    {
        return this.NativeObject;
    }

    ~NodeMapFactory() { this.Dispose(false); }
}
