/*
 * Wraps a native interface-info object. The constructor stores the handle through NativeObject,
 * whose setter also gives the base class the pointer from the native parent cast. FreeNativeObject
 * releases the native object and zeroes both pointers.
 */
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native;

internal class InterfaceInfo : InfoBase, IDisposable
{
    private IntPtr _nativeObject;

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CInterfaceInfo__Free", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CInterfaceInfo__Free(IntPtr self);

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CInterfaceInfo__CastToParent", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CInterfaceInfo__CastToParent(IntPtr self);

    internal IntPtr NativeObject
    {
        get => this._nativeObject;
        set
        {
            this._nativeObject = value;
            base.NativeObject = this.CastToParent();
        }
    }

    internal InterfaceInfo(IntPtr nativeObject, bool shouldManageNativeMemory = true)
        : base(IntPtr.Zero, shouldManageNativeMemory)
    {
        this.NativeObject = nativeObject;
    }

    private protected override void FreeNativeObject()
    {
        CInterfaceInfo__Free(NativeObject);
        this.NativeObject = IntPtr.Zero;
    }

    private protected new IntPtr CastToParent()
    {
        // A zero handle returns zero without calling the native cast. This keeps the cast from
        // receiving a null pointer when FreeNativeObject clears the handle through the setter.
        return this.NativeObject == IntPtr.Zero ? IntPtr.Zero : CInterfaceInfo__CastToParent(NativeObject);
    }

    ~InterfaceInfo() { this.Dispose(false); }
}
