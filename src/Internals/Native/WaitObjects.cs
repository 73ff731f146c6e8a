/*
 * Wraps a native collection of wait objects and waits on all or any of them with a timeout. Add
 * takes each IWaitObject's native pointer, so only the concrete WaitObject type works, and
 * RemoveAll empties the native collection. The plain waits return a boolean. The Ex variants also
 * take isAlertable and return a WaitResult. Both Any variants hand back an index written by the
 * native side. Each call checks the native error pointer with PInvoker.HandleExceptions before
 * returning.
 */
using System;
using System.Runtime.InteropServices;

using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
internal class WaitObjects : NativeObjectWrapper
{
    /// <summary>
    /// Native collection pointer. CastToParent returns it unchanged, so the base copy holds the
    /// same value.
    /// </summary>
    private IntPtr _nativeObject;
    #region P-invoke declarations
    [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "WaitObjects__New_1", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr WaitObjects__New();
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern uint WaitObjects_Add(IntPtr self, IntPtr waitObject, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern void WaitObjects_RemoveAll(IntPtr self, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool WaitObjects_WaitForAll(IntPtr self, uint timeout, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool WaitObjects_WaitForAny(IntPtr self, uint timeout, out uint index, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern WaitResult WaitObjects_WaitForAllEx(IntPtr self, uint timeout, bool isAlertable, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern WaitResult WaitObjects_WaitForAnyEx(IntPtr self, uint timeout, bool isAlertable, out uint index, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern void WaitObjects__Free(IntPtr self);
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

    /// <summary>
    /// Adopts an existing collection. shouldManageNativeMemory is forwarded to the base, and the
    /// setter then assigns the real pointer.
    /// </summary>
    internal WaitObjects(IntPtr nativeObject, bool shouldManageNativeMemory = true)
        : base(IntPtr.Zero, shouldManageNativeMemory)
    {
        this.NativeObject = nativeObject;
    }

    public WaitObjects()
    {
        #region P-invoke initialization
        // Creates a new, empty native collection and relies on the base's parameterless
        // constructor.
        NativeObject = WaitObjects__New();
        #endregion
    }

    public uint Add(IWaitObject waitObject)
    {
        #region P-invoke call to WaitObjects_Add
        // waitObject must be a WaitObject. Any other IWaitObject makes the as-cast null, and
        // reading NativeObject then throws NullReferenceException. The native uint result is
        // returned as is.
        var result = WaitObjects_Add(NativeObject, (waitObject as WaitObject)!.NativeObject, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    public void RemoveAll()
    {
        #region P-invoke call to WaitObjects_RemoveAll
        WaitObjects_RemoveAll(NativeObject, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        #endregion
    }

    public bool WaitForAll(uint timeout)
    {
        #region P-invoke call to WaitObjects_WaitForAll
        var result = WaitObjects_WaitForAll(NativeObject, timeout, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    public bool WaitForAny(uint timeout, out uint index)
    {
        // index starts at 0 and is then overwritten through the native call's out parameter.
        index = 0;
        #region P-invoke call to WaitObjects_WaitForAny
        var result = WaitObjects_WaitForAny(NativeObject, timeout, out index, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    public WaitResult WaitForAllEx(uint timeout, bool isAlertable)
    {
        #region P-invoke call to WaitObjects_WaitForAllEx
        var result = WaitObjects_WaitForAllEx(NativeObject, timeout, isAlertable, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    public WaitResult WaitForAnyEx(uint timeout, bool isAlertable, out uint index)
    {
        #region P-invoke call to WaitObjects_WaitForAnyEx
        // Unlike WaitForAny, index is not preset here; its value comes only from the native out
        // parameter.
        var result = WaitObjects_WaitForAnyEx(NativeObject, timeout, isAlertable, out index, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    #region Overrides of ObjectWrapper
    private protected override void FreeNativeObject()
    {
        WaitObjects__Free(NativeObject);
        // The clear goes through the setter, so the base copy is zeroed along with this field.
        NativeObject = IntPtr.Zero;
    }

    private protected IntPtr CastToParent()
    {
        return NativeObject;
    }

    #endregion

    ~WaitObjects()
    {
        Dispose(false);
    }
}
}
