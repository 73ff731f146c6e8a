/*
 * Wraps a native device info object so its properties can be read and written from managed code.
 * The class keeps its own pointer and, whenever that pointer changes, gives InfoBase the pointer
 * cast to the parent type, so members at both levels act on the same native object. Each accessor
 * calls one native export and then lets PInvoker.HandleExceptions deal with any reported exception
 * before returning. Setters return this for chaining, and FreeNativeObject releases the native
 * object and clears both pointers.
 */
using Basler.Pylon.Internals.Native.Helpers;
using System;
using System.Runtime.InteropServices;

namespace Basler.Pylon.Internals.Native
{
  internal class DeviceInfo : InfoBase, IDisposable
  {
    private IntPtr _nativeObject;

    // DllImports.
    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CDeviceInfo__New_1", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CDeviceInfo__New(); // construct

    [DllImport("Basler.Pylon.ExternC", EntryPoint = "CDeviceInfo__New_2", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CDeviceInfo__New(IntPtr other); // copy construct

    [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CDeviceInfo_GetSerialNumber(IntPtr self, out IntPtr exception); // get_SerialNumber

    [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CDeviceInfo_SetSerialNumber(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string SerialNumberValue, out IntPtr exception); // set_SerialNumber

    [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CDeviceInfo_GetUserDefinedName(IntPtr self, out IntPtr exception); // get_UserDefinedName

    [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CDeviceInfo_SetDeviceClass(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string DeviceClassValue, out IntPtr exception); // set_DeviceClass

    [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CDeviceInfo_GetMacAddress(IntPtr self, out IntPtr exception); // get_MacAddress

    [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CDeviceInfo_SetPropertyValue(IntPtr self, [MarshalAs(UnmanagedType.LPUTF8Str)] string Name, [MarshalAs(UnmanagedType.LPUTF8Str)] string Value, out IntPtr exception); // SetPropertyValue

    [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool CDeviceInfo_IsSubset(IntPtr self, IntPtr Subset, out IntPtr exception); // IsSubset

    [DllImport("Basler.Pylon.ExternC", CallingConvention =CallingConvention.Cdecl)]
    private static extern void CDeviceInfo__Free(IntPtr self); // destruct

    [DllImport("Basler.Pylon.ExternC", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CDeviceInfo__CastToParent(IntPtr self); // CastToParent

    internal IntPtr NativeObject
    {
      get { return _nativeObject; }
      // The setter is the one place that keeps both pointers in step. Setting zero also clears the
      // parent pointer, because CastToParent maps zero to zero without calling native code.
      set
      {
        _nativeObject = value;
        base.NativeObject = CastToParent();
      }
    }

    /// <summary>
    /// The base starts with a null pointer and receives the real parent pointer when the body
    /// assigns NativeObject. shouldManageNativeMemory is handed to InfoBase, while the public
    /// constructors always pass true.
    /// </summary>
    internal DeviceInfo(IntPtr nativeObject, bool shouldManageNativeMemory = true)
      : base(IntPtr.Zero, shouldManageNativeMemory)
    {
      this.NativeObject = nativeObject;
    }

    // construct
    public DeviceInfo()
      : base(IntPtr.Zero, true)
    {
      this.NativeObject = CDeviceInfo__New();
    }

    // copy construct
    public DeviceInfo(DeviceInfo other)
      : base(IntPtr.Zero, true)
    {
      // other must not be null, because its NativeObject is read directly and passed to the native
      // constructor.
      this.NativeObject = CDeviceInfo__New(other.NativeObject);
    }

    // get_SerialNumber
    public string GetSerialNumber()
    {
      IntPtr retVal = CDeviceInfo_GetSerialNumber(NativeObject, out var exception);
      // The returned native string is converted before HandleExceptions runs, so the conversion
      // happens even when the call reported an error.
      string returnValue = retVal.AsString();
      PInvoker.HandleExceptions(exception, null);
      return returnValue;
    }

    // set_SerialNumber
    public new DeviceInfo SetSerialNumber(string serialNumberValue)
    {
      // The new modifier hides an InfoBase member with the same name, so which one runs depends on
      // the static type of the reference. Returning this allows chains such as
      // info.SetSerialNumber(a).SetDeviceClass(b).
      CDeviceInfo_SetSerialNumber(NativeObject, serialNumberValue, out var exception);
      PInvoker.HandleExceptions(exception, null);
      return this; // Note: This could be this.Base OR this.Derived
    }

    // get_UserDefinedName
    public string GetUserDefinedName()
    {
      IntPtr retVal = CDeviceInfo_GetUserDefinedName(NativeObject, out var exception);
      string returnValue = retVal.AsString();
      PInvoker.HandleExceptions(exception, null);
      return returnValue;
    }

    // set_DeviceClass
    public new DeviceInfo SetDeviceClass(string deviceClassValue)
    {
      CDeviceInfo_SetDeviceClass(NativeObject, deviceClassValue, out var exception);
      PInvoker.HandleExceptions(exception, null);
      return this; // Note: This could be this.Base OR this.Derived
    }

    // get_MacAddress
    public string GetMacAddress()
    {
      IntPtr retVal = CDeviceInfo_GetMacAddress(NativeObject, out var exception);
      string returnValue = retVal.AsString();
      PInvoker.HandleExceptions(exception, null);
      return returnValue;
    }

    // SetPropertyValue
    public override IProperties SetPropertyValue(string name, string value)
    {
      CDeviceInfo_SetPropertyValue(NativeObject, name, value, out var exception);
      PInvoker.HandleExceptions(exception, null);
      return this; // Note: This could be this.Base OR this.Derived
    }

    // IsSubset
    public override bool IsSubset(IProperties subset)
    {
      // subset must be an InfoBase; any other IProperties makes the as-cast yield null, and
      // reading NativeObject then throws. The parent-level pointer of subset is passed, not a
      // DeviceInfo pointer.
      bool retVal = CDeviceInfo_IsSubset(NativeObject, (subset as InfoBase)!.NativeObject, out var exception);
      PInvoker.HandleExceptions(exception, null);
      return retVal;
    }

    // destruct
    private protected override void FreeNativeObject()
    {
      CDeviceInfo__Free(NativeObject);
      // Assigning zero through the property also clears the InfoBase pointer.
      NativeObject = IntPtr.Zero;
    }

    // CastToParent
    private protected IntPtr CastToParent()
    {
      // A zero pointer short-circuits so the native cast is never called on null, which
      // FreeNativeObject relies on when it resets the pointer.
      return NativeObject == IntPtr.Zero ? IntPtr.Zero : CDeviceInfo__CastToParent(NativeObject);
    }

    /// <summary>
    /// The finalizer leaves the cleanup to Dispose(bool) with disposing set to false.
    /// </summary>
    ~DeviceInfo()
    {
      // Do not re-create Dispose clean-up code here.
      // Calling Dispose(disposing: false) is optimal in terms of
      // readability and maintainability.
      Dispose(disposing: false);
    }
  }
}
