/*
 * Wraps a native video writer so managed code can configure it, open a file, add frames and close
 * it. Parameters, open state and the node map all live in the native object. The wrapper keeps
 * only the pointer, mirrored into the base by the NativeObject setter. A frame enters either as a
 * raw buffer with its size, pixel type, dimensions, paddingX and orientation, or as an IImage
 * wrapper. CanAddWithoutConversion takes the same description without the buffer. Every native
 * error comes back through an out pointer checked by PInvoker.HandleExceptions.
 */
using System;
using System.Runtime.InteropServices;

using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
internal class VideoWriter : NativeObjectWrapper
{
    /// <summary>
    /// Native writer pointer. CastToParent returns it unchanged, so the base copy holds the same
    /// value.
    /// </summary>
    private IntPtr _nativeObject;
    #region P-invoke declarations
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CVideoWriter__New();
    /// <summary>
    /// Static and takes no self pointer, so it can be called before any writer exists.
    /// </summary>
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool CVideoWriter_IsSupported(out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern void CVideoWriter_SetParameter(IntPtr self, uint width, uint height, PixelType inputPixelType, double framesPerSecondPlaybackSpeed, uint quality, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern void CVideoWriter_Open(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string filename, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool CVideoWriter_IsOpen(IntPtr self, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern void CVideoWriter_Close(IntPtr self, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "CVideoWriter_Add_1", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CVideoWriter_Add(IntPtr self, IntPtr pBuffer, ulong bufferSize, PixelType pixelType, uint width, uint height, ulong paddingX, ImageOrientation orientation, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "CVideoWriter_Add_2", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CVideoWriter_Add(IntPtr self, IntPtr image, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "CVideoWriter_CanAddWithoutConversion_1", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool CVideoWriter_CanAddWithoutConversion(IntPtr self, PixelType pixelType, uint width, uint height, ulong paddingX, ImageOrientation orientation, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CVideoWriter_GetNodeMap(IntPtr self, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern void CVideoWriter__Free(IntPtr self);
    #endregion

    internal IntPtr NativeObject
    {
        get => _nativeObject;
        set
        {
            _nativeObject = value;
            // ReSharper disable once VirtualMemberCallInConstructor
            base.NativeObject = CastToParent();
        }
    }

    internal VideoWriter(IntPtr nativeObject, bool shouldManageNativeMemory = true)
        : base(IntPtr.Zero, shouldManageNativeMemory)
    {
        this.NativeObject = nativeObject;
    }

    public VideoWriter()
    {
        #region P-invoke initialization
        NativeObject = CVideoWriter__New();
        #endregion
    }

    public static bool IsSupported()
    {
        #region P-invoke call to CVideoWriter_IsSupported
        var result = CVideoWriter_IsSupported(out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    /// <summary>
    /// Sends frame size, input pixel type, playback rate in frames per second and quality to the
    /// native writer in one call.
    /// </summary>
    public void SetParameter(uint width, uint height, PixelType inputPixelType, double framesPerSecondPlaybackSpeed, uint quality)
    {
        #region P-invoke call to CVideoWriter_SetParameter
        CVideoWriter_SetParameter(NativeObject, width, height, inputPixelType, framesPerSecondPlaybackSpeed, quality, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        #endregion
    }

    public void Open(string filename)
    {
        #region P-invoke call to CVideoWriter_Open
        // The LPUTF8Str attribute on the declaration makes the file name cross the boundary as a
        // UTF-8 string.
        CVideoWriter_Open(NativeObject, filename, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        #endregion
    }

    public bool IsOpen()
    {
        #region P-invoke call to CVideoWriter_IsOpen
        var result = CVideoWriter_IsOpen(NativeObject, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    public void Close()
    {
        #region P-invoke call to CVideoWriter_Close
        CVideoWriter_Close(NativeObject, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        #endregion
    }

    /// <summary>
    /// The buffer crosses the boundary as a raw address. The caller must keep that memory alive and
    /// unmoved until the call returns.
    /// </summary>
    public void Add(IntPtr pBuffer, ulong bufferSize, PixelType pixelType, uint width, uint height, ulong paddingX, ImageOrientation orientation)
    {
        #region P-invoke call to CVideoWriter_Add
        CVideoWriter_Add(NativeObject, pBuffer, bufferSize, pixelType, width, height, paddingX, orientation, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        #endregion
    }

    public void Add(IImage image)
    {
        #region P-invoke call to CVideoWriter_Add
        // image must be an IImage.Wrapper. Any other IImage makes the as-cast null, and reading
        // NativeObject then throws NullReferenceException.
        CVideoWriter_Add(NativeObject, (image as IImage.Wrapper)!.NativeObject, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        #endregion
    }

    /// <summary>
    /// Takes the raw-buffer Add's frame description without the buffer, so a format can be tested
    /// before any frame is added.
    /// </summary>
    public bool CanAddWithoutConversion(PixelType pixelType, uint width, uint height, ulong paddingX, ImageOrientation orientation)
    {
        #region P-invoke call to CVideoWriter_CanAddWithoutConversion
        var result = CVideoWriter_CanAddWithoutConversion(NativeObject, pixelType, width, height, paddingX, orientation, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    public INodeMap? GetNodeMap()
    {
        #region P-invoke call to CVideoWriter_GetNodeMap
        var result = CVideoWriter_GetNodeMap(NativeObject, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        #endregion
        // No zero check is made before wrapping, so this returns a wrapper rather than null.
        return new INodeMap.Wrapper(result, false);
    }

    #region Overrides of ObjectWrapper
    private protected override void FreeNativeObject()
    {
        CVideoWriter__Free(NativeObject);
        // The clear goes through the setter, so the base copy is zeroed along with this field.
        NativeObject = IntPtr.Zero;
    }

    private protected IntPtr CastToParent()
    {
        return NativeObject;
    }

    #endregion

    ~VideoWriter()
    {
        Dispose(false);
    }
}
}
