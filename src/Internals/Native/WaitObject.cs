/*
 * Wraps a native wait object that this class only borrows. It is built from an existing pointer
 * and passes false to the base for native memory management. Wait forwards a timeout to the native
 * side, checks the error pointer with PInvoker.HandleExceptions and returns the native boolean.
 * WaitObjects.Add reads the pointer from this concrete type.
 */
using System;
using System.Runtime.InteropServices;

using Basler.Pylon.Internals.Native.Helpers;

namespace Basler.Pylon.Internals.Native
{
internal class WaitObject : NativeObjectWrapper, IWaitObject
{
    private IntPtr _nativeObject;
    #region P-invoke declarations
    [DllImport(DllNames.BaslerPylonExternC, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool WaitObject_Wait(IntPtr self, uint timeout, out IntPtr exception);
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
    /// The only constructor, so every instance wraps a pointer obtained elsewhere.
    /// </summary>
    internal WaitObject(IntPtr nativeObject)
        : base(IntPtr.Zero, false)
    {
        this.NativeObject = nativeObject;
    }

    public bool Wait(uint timeout)
    {
        #region P-invoke call to WaitObject_Wait
        var result = WaitObject_Wait(NativeObject, timeout, out IntPtr exception);
        PInvoker.HandleExceptions(exception);
        return result;
        #endregion
    }

    #region Overrides of ObjectWrapper
    /// <summary>
    /// Always throws NotSupportedException, since this wrapper does not own the native object.
    /// </summary>
    private protected override void FreeNativeObject()
        => throw new NotSupportedException();

    private protected IntPtr CastToParent()
    {
        return NativeObject;
    }

    #endregion

    ~WaitObject()
    {
        Dispose(false);
    }
}
}
