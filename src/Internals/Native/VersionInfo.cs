/*
 * Wraps a native version record with major, minor, subminor and build parts. Each public
 * constructor maps to its own native constructor entry point: one takes a checkBuild flag and two
 * take explicit parts. The internal constructor adopts an existing pointer instead. Each getter
 * reads one part from the native object and passes the error pointer to PInvoker.HandleExceptions
 * before returning the value. FreeNativeObject releases the native record and clears the stored
 * pointer, and the finalizer reaches it through Dispose(false).
 */
using System;
using System.Runtime.InteropServices;

using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
internal class VersionInfo : NativeObjectWrapper
{
    /// <summary>
    /// Native version pointer. CastToParent returns it unchanged, so the base copy holds the same
    /// value.
    /// </summary>
    private IntPtr _nativeObject;
    #region P-invoke declarations
    /// <summary>
    /// These overloads share one C# name but bind to distinct exported symbols through EntryPoint,
    /// because C exports cannot be overloaded.
    /// </summary>
    [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "VersionInfo__New_1", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr VersionInfo__New(bool checkBuild);
    [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "VersionInfo__New_2", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr VersionInfo__New(uint major, uint minor, uint subminor);
    [DllImport(DllNames.BaslerPylonExternC, EntryPoint = "VersionInfo__New_3", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr VersionInfo__New(uint major, uint minor, uint subminor, uint build);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern uint VersionInfo_getMajor(IntPtr self, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern uint VersionInfo_getMinor(IntPtr self, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern uint VersionInfo_getSubminor(IntPtr self, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern uint VersionInfo_getBuild(IntPtr self, out IntPtr exception);
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern void VersionInfo__Free(IntPtr self);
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
    /// checkBuild is passed straight to the native constructor. This constructor and the next two
    /// rely on the base's parameterless constructor.
    /// </summary>
    public VersionInfo(bool checkBuild = false)
    {
        #region P-invoke initialization
        NativeObject = VersionInfo__New(checkBuild);
        #endregion
    }

    public VersionInfo(uint major, uint minor, uint subminor)
    {
        #region P-invoke initialization
        NativeObject = VersionInfo__New(major, minor, subminor);
        #endregion
    }

    /// <summary>
    /// Unlike the three-part form, this constructor also supplies the build number that GetBuild
    /// reads.
    /// </summary>
    public VersionInfo(uint major, uint minor, uint subminor, uint build)
    {
        #region P-invoke initialization
        NativeObject = VersionInfo__New(major, minor, subminor, build);
        #endregion
    }

    /// <summary>
    /// Adopts an existing pointer. The base starts at zero, and the setter fills it with the real
    /// pointer.
    /// </summary>
    internal VersionInfo(IntPtr nativeObject, bool shouldManageNativeMemory = true)
        : base(IntPtr.Zero, shouldManageNativeMemory)
    {
        this.NativeObject = nativeObject;
    }

    public uint GetMajor()
    {
        #region P-invoke call to VersionInfo_getMajor
        var result = VersionInfo_getMajor(NativeObject, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    public uint GetMinor()
    {
        #region P-invoke call to VersionInfo_getMinor
        var result = VersionInfo_getMinor(NativeObject, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    public uint GetSubminor()
    {
        #region P-invoke call to VersionInfo_getSubminor
        var result = VersionInfo_getSubminor(NativeObject, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    public uint GetBuild()
    {
        #region P-invoke call to VersionInfo_getBuild
        var result = VersionInfo_getBuild(NativeObject, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    #region Overrides of ObjectWrapper
    private protected override void FreeNativeObject()
    {
        VersionInfo__Free(NativeObject);
        // The clear goes through the setter, so the base copy is zeroed along with this field.
        NativeObject = IntPtr.Zero;
    }

    private protected IntPtr CastToParent()
    {
        return NativeObject;
    }

    #endregion

    ~VersionInfo()
    {
        Dispose(false);
    }
}
}
