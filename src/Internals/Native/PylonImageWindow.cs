/*
 * Wraps a native image window so managed code can use it on Windows only. Each public method
 * forwards to one exported C function, passing the stored pointer first and an out parameter
 * through which the native side reports an error. That error pointer goes to
 * PInvoker.HandleExceptions before any result is returned. The pointer lives in _nativeObject and
 * is copied into the base wrapper by the NativeObject setter. FreeNativeObject releases the native
 * window, and the finalizer reaches it through Dispose(false).
 */
using System;
using System.Runtime.InteropServices;

using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal class PylonImageWindow : NativeObjectWrapper, IDisposable
{
    /// <summary>
    /// Raw pointer to the native window. Change it only through the NativeObject setter so the base
    /// copy stays in step.
    /// </summary>
    private IntPtr _nativeObject;
    #region P-invoke declarations
    [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "CPylonImageWindow__New_1", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CPylonImageWindow__New();
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CPylonImageWindow_GetWindowHandle(IntPtr self, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern void CPylonImageWindow_Attach(IntPtr self, ulong winIndex, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern ulong CPylonImageWindow_Detach(IntPtr self, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern void CPylonImageWindow_Show(IntPtr self, int nShow, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool CPylonImageWindow_Close(IntPtr self, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern void CPylonImageWindow__Free(IntPtr self);
    #endregion

    internal IntPtr NativeObject
    {
        get => _nativeObject;
        // CastToParent returns the pointer itself here, so after every assignment the base copy
        // equals this field.
        set
        {
            _nativeObject = value;
            // ReSharper disable once VirtualMemberCallInConstructor
            base.NativeObject = CastToParent();
        }
    }

    /// <summary>
    /// Adopts an existing native window. The base starts with a zero pointer, and the setter then
    /// fills in both this field and the base copy. shouldManageNativeMemory is only forwarded to
    /// the base.
    /// </summary>
    internal PylonImageWindow(IntPtr nativeObject, bool shouldManageNativeMemory = true)
        : base(IntPtr.Zero, shouldManageNativeMemory)
    {
        this.NativeObject = nativeObject;
    }

    public PylonImageWindow()
    {
        #region P-invoke initialization
        // Creates a fresh native window. This native call has no exception out parameter, so no
        // error check follows.
        NativeObject = CPylonImageWindow__New();
        #endregion
    }

    public IntPtr GetWindowHandle()
    {
        #region P-invoke call to CPylonImageWindow_GetWindowHandle
        var result = CPylonImageWindow_GetWindowHandle(NativeObject, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    public void Attach(ulong winIndex)
    {
        #region P-invoke call to CPylonImageWindow_Attach
        CPylonImageWindow_Attach(NativeObject, winIndex, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        #endregion
    }

    public ulong Detach()
    {
        #region P-invoke call to CPylonImageWindow_Detach
        var result = CPylonImageWindow_Detach(NativeObject, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    public void Show(ShowMode showMode = ShowMode.Show)
    {
        #region P-invoke call to CPylonImageWindow_Show
        // The enum crosses the boundary as its underlying int value.
        CPylonImageWindow_Show(NativeObject, (int)showMode, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        #endregion
    }

    public bool Close()
    {
        #region P-invoke call to CPylonImageWindow_Close
        var result = CPylonImageWindow_Close(NativeObject, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    #region Overrides of ObjectWrapper
    private protected override void FreeNativeObject()
    {
        CPylonImageWindow__Free(NativeObject);
        // The reset goes through the setter, so both this field and the base copy are zero once
        // the native window is freed.
        NativeObject = IntPtr.Zero;
    }

    private protected IntPtr CastToParent()
    {
        return NativeObject;
    }

    #endregion

    ~PylonImageWindow()
    {
        Dispose(false);
    }
}
}
