/*
 * Holds a set of data components in native code. They can be counted, fetched by index, or looked
 * up as the first image component, optionally by type and source id. A container can be filled by
 * Load or written out with Save, both keyed by a file name marshalled as UTF-8. Every fetched
 * component is wrapped in a new PylonDataComponent with the default ownership flag, so each call
 * yields its own wrapper to dispose.
 */
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native;

internal class PylonDataContainer : NativeObjectWrapper, IDisposable
{
    private IntPtr _nativeObject;

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataContainer__New", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CPylonDataContainer__New();

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataContainer_GetDataComponentCount", CallingConvention = CallingConvention.Cdecl)]
    private static extern long CPylonDataContainer_GetDataComponentCount(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataContainer_GetDataComponent", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CPylonDataContainer_GetDataComponent(IntPtr self, long index, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataContainer_Save", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CPylonDataContainer_Save(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string filename, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataContainer_Load", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CPylonDataContainer_Load(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string filename, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataContainer_GetFirstImageDataComponent", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CPylonDataContainer_GetFirstImageDataComponent(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool throwIfNotFound, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataContainer_GetFirstImageDataComponentByTypeAndSource", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CPylonDataContainer_GetFirstImageDataComponentByTypeAndSource(IntPtr self, int type, ulong sourceId, [MarshalAs(UnmanagedType.I1)] bool throwIfNotFound, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataContainer__Free", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CPylonDataContainer__Free(IntPtr self);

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
    /// Wraps an existing native container; the base starts with zero and the setter supplies the
    /// handle.
    /// </summary>
    internal PylonDataContainer(IntPtr nativeObject, bool shouldManageNativeMemory = true)
        : base(IntPtr.Zero, shouldManageNativeMemory)
    {
        this.NativeObject = nativeObject;
    }

    /// <summary>
    /// Creates a new native container, passing the ownership flag to the base explicitly as true.
    /// </summary>
    public PylonDataContainer()
        : base(IntPtr.Zero, true)
    {
        this.NativeObject = CPylonDataContainer__New();
    }

    public long GetDataComponentCount()
    {
        var result = CPylonDataContainer_GetDataComponentCount(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    /// <summary>
    /// index is passed as a long with no check in the wrapper; GetDataComponentCount gives the
    /// number of components to iterate over.
    /// </summary>
    public PylonDataComponent GetDataComponent(long index)
    {
        var nativeObject = CPylonDataContainer_GetDataComponent(this.NativeObject, index, out var exception);
        HandleExceptions(exception);
        return new PylonDataComponent(nativeObject);
    }

    public void Save(string filename)
    {
        CPylonDataContainer_Save(this.NativeObject, filename, out var exception);
        HandleExceptions(exception);
    }

    public void Load(string filename)
    {
        CPylonDataContainer_Load(this.NativeObject, filename, out var exception);
        HandleExceptions(exception);
    }

    /// <summary>
    /// throwIfNotFound is marshalled as a one-byte bool (UnmanagedType.I1) rather than the default
    /// four-byte form. The returned pointer is wrapped without any zero check.
    /// </summary>
    public PylonDataComponent GetFirstImageDataComponent(bool throwIfNotFound)
    {
        var nativeObject = CPylonDataContainer_GetFirstImageDataComponent(this.NativeObject, throwIfNotFound, out var exception);
        HandleExceptions(exception);
        return new PylonDataComponent(nativeObject);
    }

    /// <summary>
    /// The component type crosses to native code as an int. sourceId selects among components by
    /// the value PylonDataComponent.GetSourceId reports.
    /// </summary>
    public PylonDataComponent GetFirstImageDataComponent(ComponentType type, ulong sourceId, bool throwIfNotFound)
    {
        var nativeObject = CPylonDataContainer_GetFirstImageDataComponentByTypeAndSource(this.NativeObject, (int)type, sourceId, throwIfNotFound, out var exception);
        HandleExceptions(exception);
        return new PylonDataComponent(nativeObject);
    }

    /// <summary>
    /// Frees the native container and clears the handle. Components fetched earlier have their own
    /// wrappers and their own FreeNativeObject.
    /// </summary>
    private protected override void FreeNativeObject()
    {
        CPylonDataContainer__Free(this.NativeObject);
        this.NativeObject = IntPtr.Zero;
    }

    private protected IntPtr CastToParent()
    {
        return this.NativeObject;
    }

    ~PylonDataContainer() { this.Dispose(false); }
}
