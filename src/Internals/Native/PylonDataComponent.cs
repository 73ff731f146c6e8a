/*
 * Exposes one component of a data container as read-only queries on a native handle. Instances
 * come only from a handle passed to the internal constructor, which PylonDataContainer supplies
 * when it looks up components. Each getter makes one native call, hands the out error pointer to
 * HandleExceptions, and returns the native value unchanged. Nothing is cached, so every call goes
 * to native code.
 */
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native;

internal class PylonDataComponent : NativeObjectWrapper, IDisposable
{
    private IntPtr _nativeObject;

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataComponent_IsValid", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool CPylonDataComponent_IsValid(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataComponent_GetComponentType", CallingConvention = CallingConvention.Cdecl)]
    private static extern ComponentType CPylonDataComponent_GetComponentType(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataComponent_GetPixelType", CallingConvention = CallingConvention.Cdecl)]
    private static extern PixelType CPylonDataComponent_GetPixelType(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataComponent_GetWidth", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint CPylonDataComponent_GetWidth(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataComponent_GetHeight", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint CPylonDataComponent_GetHeight(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataComponent_GetOffsetX", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint CPylonDataComponent_GetOffsetX(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataComponent_GetOffsetY", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint CPylonDataComponent_GetOffsetY(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataComponent_GetPaddingX", CallingConvention = CallingConvention.Cdecl)]
    private static extern ulong CPylonDataComponent_GetPaddingX(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataComponent_GetData", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CPylonDataComponent_GetData(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataComponent_GetDataSize", CallingConvention = CallingConvention.Cdecl)]
    private static extern long CPylonDataComponent_GetDataSize(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataComponent_GetTimeStamp", CallingConvention = CallingConvention.Cdecl)]
    private static extern ulong CPylonDataComponent_GetTimeStamp(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataComponent_GetSourceId", CallingConvention = CallingConvention.Cdecl)]
    private static extern ulong CPylonDataComponent_GetSourceId(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CPylonDataComponent__Free", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CPylonDataComponent__Free(IntPtr self);

    /// <summary>
    /// The setter keeps the subclass field and the base pointer equal, since CastToParent returns
    /// the handle unchanged.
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
    /// The only constructor: it wraps an existing handle and passes shouldManageNativeMemory to the
    /// base. The flag defaults to true, which is the form PylonDataContainer uses.
    /// </summary>
    internal PylonDataComponent(IntPtr nativeObject, bool shouldManageNativeMemory = true)
        : base(IntPtr.Zero, shouldManageNativeMemory)
    {
        this.NativeObject = nativeObject;
    }

    /// <summary>
    /// The validity flag comes straight from native code; this wrapper adds no check of its own.
    /// </summary>
    public bool IsValid()
    {
        var result = CPylonDataComponent_IsValid(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    /// <summary>
    /// The enum return types are marshalled directly from the native return value, so a value
    /// outside the defined enum members arrives unchanged.
    /// </summary>
    public ComponentType GetComponentType()
    {
        var result = CPylonDataComponent_GetComponentType(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    public PixelType GetPixelType()
    {
        var result = CPylonDataComponent_GetPixelType(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    /// <summary>
    /// Width and height are unsigned 32-bit values, with no conversion or range check in the
    /// wrapper.
    /// </summary>
    public uint GetWidth()
    {
        var result = CPylonDataComponent_GetWidth(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    public uint GetHeight()
    {
        var result = CPylonDataComponent_GetHeight(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    /// <summary>
    /// The X and Y offsets are read separately and, like the size, are passed through as native
    /// code gives them.
    /// </summary>
    public uint GetOffsetX()
    {
        var result = CPylonDataComponent_GetOffsetX(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    public uint GetOffsetY()
    {
        var result = CPylonDataComponent_GetOffsetY(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    /// <summary>
    /// Padding is read as a 64-bit unsigned value, unlike the 32-bit width and offsets. Callers
    /// that mix them in arithmetic need to widen the smaller types.
    /// </summary>
    public ulong GetPaddingX()
    {
        var result = CPylonDataComponent_GetPaddingX(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    /// <summary>
    /// Returns the raw pointer as given, with no copy made here; GetDataSize supplies the length to
    /// pair with it.
    /// </summary>
    public IntPtr GetData()
    {
        var data = CPylonDataComponent_GetData(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return data;
    }

    /// <summary>
    /// The size comes back as a signed 64-bit value, the same type as the count
    /// OutputDevFileStream.Write takes.
    /// </summary>
    public long GetDataSize()
    {
        var result = CPylonDataComponent_GetDataSize(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    /// <summary>
    /// Timestamp and source id are both unsigned 64-bit values read straight from native code. The
    /// source id is the same kind of value PylonDataContainer takes to pick a component by source.
    /// </summary>
    public ulong GetTimeStamp()
    {
        var result = CPylonDataComponent_GetTimeStamp(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    public ulong GetSourceId()
    {
        var result = CPylonDataComponent_GetSourceId(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    /// <summary>
    /// Frees the native component, then clears the handle through the setter, which also zeroes the
    /// base pointer.
    /// </summary>
    private protected override void FreeNativeObject()
    {
        CPylonDataComponent__Free(this.NativeObject);
        this.NativeObject = IntPtr.Zero;
    }

    private protected IntPtr CastToParent()
    {
        return this.NativeObject;
    }

    ~PylonDataComponent() { this.Dispose(false); }
}
