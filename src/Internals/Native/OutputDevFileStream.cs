/*
 * Writes a file on a device through a native output stream. The stream is created empty. Open ties
 * it to a node map and a file name, Write and Flush push data, and Close ends it. IsOpen,
 * HasFailed and IsEoF read back the native stream state. Every call passes the native error
 * pointer to HandleExceptions before returning. FreeNativeObject releases the native stream and
 * clears the handle.
 */
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native;

internal class OutputDevFileStream : NativeObjectWrapper, IDisposable
{
    private IntPtr _nativeObject;

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "ODevFileStream__New_3", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr ODevFileStream__New();

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "ODevFileStream_is_open", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool ODevFileStream_is_open(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "ODevFileStream_fail", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool ODevFileStream_fail(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "ODevFileStream_eof", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool ODevFileStream_eof(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "ODevFileStream_open", CallingConvention = CallingConvention.Cdecl)]
    private static extern void ODevFileStream_open(IntPtr self, IntPtr @interface, [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "ODevFileStream_write", CallingConvention = CallingConvention.Cdecl)]
    private static extern void ODevFileStream_write(IntPtr self, IntPtr buffer, long count, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "ODevFileStream_flush", CallingConvention = CallingConvention.Cdecl)]
    private static extern void ODevFileStream_flush(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "ODevFileStream_close", CallingConvention = CallingConvention.Cdecl)]
    private static extern void ODevFileStream_close(IntPtr self, out IntPtr exception);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "ODevFileStream__Free", CallingConvention = CallingConvention.Cdecl)]
    private static extern void ODevFileStream__Free(IntPtr self);

    /// <summary>
    /// Both the subclass field and the base pointer are set here. CastToParent returns the handle
    /// unchanged, so the two always match.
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
    /// Wraps a handle created elsewhere; the base is built with a zero pointer that the setter then
    /// replaces.
    /// </summary>
    internal OutputDevFileStream(IntPtr nativeObject, bool shouldManageNativeMemory = true)
        : base(IntPtr.Zero, shouldManageNativeMemory)
    {
        this.NativeObject = nativeObject;
    }

    public OutputDevFileStream()
    {
        this.NativeObject = ODevFileStream__New();
    }

    public bool IsOpen()
    {
        var result = ODevFileStream_is_open(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    public bool HasFailed()
    {
        var result = ODevFileStream_fail(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    public bool IsEoF()
    {
        var result = ODevFileStream_eof(this.NativeObject, out var exception);
        HandleExceptions(exception);
        return result;
    }

    /// <summary>
    /// The node map must be an INodeMap.Wrapper, because its native pointer is what the native open
    /// receives. Any other implementation of INodeMap cannot supply that pointer.
    /// </summary>
    public void Open(INodeMap @interface, string fileName)
    {
        var pointerToInterface = (@interface as INodeMap.Wrapper).NativeObject;
        ODevFileStream_open(this.NativeObject, pointerToInterface, fileName, out var exception);
        HandleExceptions(exception);
    }

    /// <summary>
    /// buffer is a raw unmanaged pointer handed on with count as given. Nothing is copied or pinned
    /// in this wrapper, so the memory must stay valid for the whole call.
    /// </summary>
    public void Write(IntPtr buffer, long count)
    {
        ODevFileStream_write(this.NativeObject, buffer, count, out var exception);
        HandleExceptions(exception);
    }

    public void Flush()
    {
        ODevFileStream_flush(this.NativeObject, out var exception);
        HandleExceptions(exception);
    }

    /// <summary>
    /// Close leaves the handle set; releasing the native object is left to FreeNativeObject.
    /// </summary>
    public void Close()
    {
        ODevFileStream_close(this.NativeObject, out var exception);
        HandleExceptions(exception);
    }

    /// <summary>
    /// Frees the native stream, then zeroes the handle through the setter so the base pointer is
    /// cleared as well.
    /// </summary>
    private protected override void FreeNativeObject()
    {
        ODevFileStream__Free(this.NativeObject);
        this.NativeObject = IntPtr.Zero;
    }

    private protected IntPtr CastToParent()
    {
        return this.NativeObject;
    }

    ~OutputDevFileStream() { this.Dispose(false); }
}
