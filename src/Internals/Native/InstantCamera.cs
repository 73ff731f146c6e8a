/*
 * Wraps a native camera object from the "Basler.Pylon.ExternC" library and forwards each managed
 * call to an exported C function, passing the native pointer as the first argument. Every native
 * call except creation and freeing also fills an out exception pointer, and
 * Helpers.PInvoker.HandleExceptions checks it before any result is used. Returned pointers are
 * wrapped in managed types such as IPylonDevice.Wrapper, WaitObject and INodeMap.Wrapper. Handlers
 * and buffer factories go through wrappers whose native pointer is replaced by the one the native
 * call returns. A managed camera context is held by a GCHandle whose value is stored natively and
 * freed when it is replaced or when the native object is freed.
 */
namespace Basler.Pylon.Internals.Native
{
  /// <summary>
  /// Keeps its own typed copy of the native pointer and passes the parent-typed value to
  /// NativeObjectWrapper through CastToParent, so the base and this class always point at the same
  /// native object.
  /// </summary>
  internal class InstantCamera : Helpers.NativeObjectWrapper
  {
    #region DLL binding
    /// <summary>
    /// Creates a native camera with no device attached. Only this entry and CInstantCamera__Free
    /// lack the out exception parameter.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera__New();
    /// <summary>
    /// The cleanup value is passed through unchanged and tells the native side how to treat the
    /// attached device.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern void CInstantCamera_Attach(System.IntPtr self, System.IntPtr pDevice, Enums.Cleanup cleanupProcedure, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_IsPylonDeviceAttached(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_IsCameraDeviceRemoved(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_HasOwnership(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern void CInstantCamera_DestroyDevice(System.IntPtr self, out System.IntPtr exception);
    /// <summary>
    /// Returns the pointer of the device that was detached, which DetachDevice wraps.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_DetachDevice(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern void CInstantCamera_Open(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_IsOpen(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern void CInstantCamera_Close(System.IntPtr self, out System.IntPtr exception);
    /// <summary>
    /// C exports cannot be overloaded, so the two StartGrabbing overloads share a C# name but bind
    /// to distinct entry points through EntryPoint.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl
      , EntryPoint = "CInstantCamera_StartGrabbing_1")]
    static extern void CInstantCamera_StartGrabbing(System.IntPtr self, GrabStrategy strategy, GrabLoop grabLoopType, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl
      , EntryPoint = "CInstantCamera_StartGrabbing_2")]
    static extern void CInstantCamera_StartGrabbing(System.IntPtr self, long maxImages, GrabStrategy strategy, GrabLoop grabLoopType, out System.IntPtr exception);
    /// <summary>
    /// grabResultPtr is in/out: the caller's current grab result pointer goes in, and the native
    /// side may write back a different one.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_RetrieveResult(System.IntPtr self, uint timeoutMs, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.IntPtr grabResultPtr, TimeoutHandling timeoutHandling, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern void CInstantCamera_StopGrabbing(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_IsGrabbing(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_GrabOne(System.IntPtr self, uint timeoutMs, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.IntPtr grabResultPtr, TimeoutHandling timeoutHandling, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern ulong CInstantCamera_GetQueuedBufferCount(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_GetGrabResultWaitObject(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_GetGrabStopWaitObject(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_GetCameraEventWaitObject(System.IntPtr self, out System.IntPtr exception);
    /// <summary>
    /// Returns a pointer that replaces the wrapper's NativeObject after registration; delegates may
    /// be null together with a zero configurator pointer.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_RegisterConfiguration(System.IntPtr self, ConfigurationEventHandler.Wrapper.EventHandlerDelegates delegates, System.IntPtr configurator, Enums.RegistrationMode mode, Enums.Cleanup cleanupProcedure, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_DeregisterConfiguration(System.IntPtr self, System.IntPtr configurator, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_RegisterImageEventHandler(System.IntPtr self, ImageEventHandler.Wrapper.EventHandlerDelegates delegates, System.IntPtr imageEventHandler, Enums.RegistrationMode mode, Enums.Cleanup cleanupProcedure, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_DeregisterImageEventHandler(System.IntPtr self, System.IntPtr imageEventHandler, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_WaitForFrameTriggerReady(System.IntPtr self, uint timeoutMs, TimeoutHandling timeoutHandling, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_CanWaitForFrameTriggerReady(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern void CInstantCamera_ExecuteSoftwareTrigger(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern void CInstantCamera_SetCameraContext(System.IntPtr self, System.IntPtr context, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_GetCameraContext(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_GetDeviceInfo(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_GetNodeMap(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_GetTLNodeMap(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_GetStreamGrabberNodeMap(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_GetEventGrabberNodeMap(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_GetInstantCameraNodeMap(System.IntPtr self, out System.IntPtr exception);
    /// <summary>
    /// Same return convention as the registration entries: the returned pointer becomes the factory
    /// wrapper's NativeObject.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_SetBufferFactory(System.IntPtr self, BufferFactory.Wrapper.EventHandlerDelegates delegates, System.IntPtr factory, Enums.Cleanup cleanupProcedure, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_IsGigE(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_IsUsb(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_IsCameraLink(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern bool CInstantCamera_IsCxp(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_GetSfncVersion(System.IntPtr self, out System.IntPtr exception);
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern System.IntPtr CInstantCamera_GetExtensionInterface(System.IntPtr self, out System.IntPtr exception);
    /// <summary>
    /// Has no exception out parameter, so a failure while freeing is never reported back to managed
    /// code.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern void CInstantCamera__Free(System.IntPtr self);
    #endregion

    #region Internal Properties
    /// <summary>
    /// Typed native pointer; read through NativeObject and never assigned directly outside its
    /// setter.
    /// </summary>
    private System.IntPtr _nativeObject;
    /// <summary>
    /// Hides the base property. The setter assigns the field first and then calls CastToParent,
    /// which reads NativeObject, so swapping these two steps would hand the base the previous
    /// pointer.
    /// </summary>
    internal new System.IntPtr NativeObject
    {
      get { return _nativeObject; }
      set
      {
        _nativeObject = value;
        base.NativeObject = CastToParent();
      }
    }
    /// <summary>
    /// Handle that keeps the current camera context object alive while its IntPtr value is stored
    /// on the native side; null when no context is set.
    /// </summary>
    System.Runtime.InteropServices.GCHandle? _cameraContextHandle;
    /// <summary>
    /// Reads and writes are serialized on _cameraContextHandleSync. Assigning any value, null
    /// included, first frees the previous handle, so each handle is released at most once by this
    /// property.
    /// </summary>
    System.Runtime.InteropServices.GCHandle? CameraContextHandle
    {
      get { lock (_cameraContextHandleSync) return _cameraContextHandle; }
      set
      {
        lock (_cameraContextHandleSync)
        {
          // Free on an unallocated handle throws InvalidOperationException, so only an allocated
          // handle is released.
          if (_cameraContextHandle?.IsAllocated == true)
            _cameraContextHandle?.Free();
          _cameraContextHandle = value;
        }
      }
    }
    /// <summary>
    /// Field initializers run before any constructor body, so the lock object exists before
    /// NativeObject or the context handle are first touched.
    /// </summary>
    readonly object _cameraContextHandleSync = new object();
    #endregion

    #region Object Construction

    /// <summary>
    /// Wraps an existing native camera. The base receives IntPtr.Zero and the real pointer is then
    /// set through NativeObject, so the typed field and the base value are both updated;
    /// shouldManageNativeMemory goes to the base unchanged.
    /// </summary>
    internal InstantCamera(System.IntPtr nativeObject, bool shouldManageNativeMemory = true)
      : base(System.IntPtr.Zero, shouldManageNativeMemory)
    {
      NativeObject = nativeObject;
    }

    /// <summary>
    /// Runs the base parameterless constructor, then creates a fresh native camera and stores it
    /// through the NativeObject setter.
    /// </summary>
    public InstantCamera()
    {
      NativeObject = CInstantCamera__New();
    }
    #endregion

    #region Client Interface
    /// <summary>
    /// device has to be an IPylonDevice.Wrapper, because only its NativeObject is passed to the
    /// native side; the default cleanup is Delete.
    /// </summary>
    public void Attach(IPylonDevice device, Enums.Cleanup cleanupProcedure = Enums.Cleanup.Delete)
    {
      CInstantCamera_Attach(NativeObject, (device as IPylonDevice.Wrapper).NativeObject, cleanupProcedure, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
    }
    /// <summary>
    /// Like the other query methods below, raises any native exception first and only then returns
    /// the native bool unchanged.
    /// </summary>
    public bool IsPylonDeviceAttached()
    {
      var ret = CInstantCamera_IsPylonDeviceAttached(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    public bool IsCameraDeviceRemoved()
    {
      var ret = CInstantCamera_IsCameraDeviceRemoved(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    public bool HasOwnership()
    {
      var ret = CInstantCamera_HasOwnership(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    /// <summary>
    /// Reports native failures through HandleExceptions and returns nothing.
    /// </summary>
    public void DestroyDevice()
    {
      CInstantCamera_DestroyDevice(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
    }
    /// <summary>
    /// Wraps whatever pointer the native side returns, using the wrapper's single-argument
    /// constructor.
    /// </summary>
    public IPylonDevice DetachDevice()
    {
      var ret = CInstantCamera_DetachDevice(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return new IPylonDevice.Wrapper(ret);
    }
    /// <summary>
    /// Open and Close carry no return value; a native failure shows up only as the exception raised
    /// by HandleExceptions.
    /// </summary>
    public void Open()
    {
      CInstantCamera_Open(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
    }
    public bool IsOpen()
    {
      var ret = CInstantCamera_IsOpen(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    public void Close()
    {
      CInstantCamera_Close(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
    }
    /// <summary>
    /// Defaults are GrabStrategy.OneByOne and GrabLoop.ProvidedByUser; binds to the _1 entry point.
    /// </summary>
    public void StartGrabbing(GrabStrategy strategy = GrabStrategy.OneByOne, GrabLoop grabLoopType = GrabLoop.ProvidedByUser)
    {
      CInstantCamera_StartGrabbing(NativeObject, strategy, grabLoopType, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
    }
    /// <summary>
    /// Same defaults as the other overload, plus a maxImages count passed as a 64-bit value to the
    /// _2 entry point.
    /// </summary>
    public void StartGrabbing(long maxImages, GrabStrategy strategy = GrabStrategy.OneByOne, GrabLoop grabLoopType = GrabLoop.ProvidedByUser)
    {
      CInstantCamera_StartGrabbing(NativeObject, maxImages, strategy, grabLoopType, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
    }
    /// <summary>
    /// Sends grabResult's current native pointer in and rebinds grabResult to the pointer that
    /// comes back. HandleExceptions runs before Initialize, so when the native call reports an
    /// exception grabResult keeps its old pointer. The native bool is returned as is, and timeouts
    /// default to ThrowException.
    /// </summary>
    public bool RetrieveResult(uint timeoutMs, GrabResult grabResult, TimeoutHandling timeoutHandling = TimeoutHandling.ThrowException)
    {
      var ptr = grabResult.NativeObject;
      var ret = CInstantCamera_RetrieveResult(NativeObject, timeoutMs, ref ptr, timeoutHandling, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      grabResult.Initialize(ptr);
      return ret;
    }
    public void StopGrabbing()
    {
      CInstantCamera_StopGrabbing(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
    }
    public bool IsGrabbing()
    {
      var ret = CInstantCamera_IsGrabbing(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    /// <summary>
    /// Follows the same in/out pointer and rebinding order as RetrieveResult, using the GrabOne
    /// entry.
    /// </summary>
    public bool GrabOne(uint timeoutMs, GrabResult grabResult, TimeoutHandling timeoutHandling = TimeoutHandling.ThrowException)
    {
      var ptr = grabResult.NativeObject;
      var ret = CInstantCamera_GrabOne(NativeObject, timeoutMs, ref ptr, timeoutHandling, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      grabResult.Initialize(ptr);
      return ret;
    }
    /// <summary>
    /// Marked Obsolete, so any use is flagged at build time; the native count comes back as an
    /// unsigned 64-bit value.
    /// </summary>
    [System.Obsolete]
    public ulong GetQueuedBufferCount()
    {
      var ret = CInstantCamera_GetQueuedBufferCount(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    /// <summary>
    /// Each of the three wait object getters builds a new WaitObject around the returned pointer on
    /// every call.
    /// </summary>
    public WaitObject GetGrabResultWaitObject()
    {
      var ret = CInstantCamera_GetGrabResultWaitObject(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return new WaitObject(ret);
    }
    public WaitObject GetGrabStopWaitObject()
    {
      var ret = CInstantCamera_GetGrabStopWaitObject(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return new WaitObject(ret);
    }
    public WaitObject GetCameraEventWaitObject()
    {
      var ret = CInstantCamera_GetCameraEventWaitObject(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return new WaitObject(ret);
    }
    /// <summary>
    /// A null configurator sends null delegates and a zero pointer. Otherwise the wrapper already
    /// attached to the configurator is reused, or a new one is made, so a handler registered again
    /// keeps a single wrapper.
    /// </summary>
    public void RegisterConfiguration(ConfigurationEventHandler configurator, Enums.RegistrationMode mode, Enums.Cleanup cleanupProcedure)
    {
      if (configurator == null)
      {
        CInstantCamera_RegisterConfiguration(NativeObject, null, System.IntPtr.Zero, mode, cleanupProcedure, out System.IntPtr ex);
        Helpers.PInvoker.HandleExceptions(ex);
      }
      else
      {
        var wrapper = configurator.GetWrapper<ConfigurationEventHandler.Wrapper>() ?? new ConfigurationEventHandler.Wrapper(configurator);
        // The pointer the native side returns becomes the wrapper's NativeObject. This happens
        // only after HandleExceptions, so on failure the wrapper keeps its pointer and this camera
        // is not recorded as a source.
        var oldPtr = CInstantCamera_RegisterConfiguration(NativeObject, wrapper.Delegates, wrapper.NativeObject, mode, cleanupProcedure, out System.IntPtr ex);
        Helpers.PInvoker.HandleExceptions(ex);
        wrapper.NativeObject = oldPtr;
        wrapper.RegisterSource(this);
      }
    }
    /// <summary>
    /// Returns false without any native call when the configurator has never been wrapped.
    /// </summary>
    public bool DeregisterConfiguration(ConfigurationEventHandler configurator)
    {
      var wrapper = configurator.GetWrapper<ConfigurationEventHandler.Wrapper>();
      if (wrapper == null) return false;
      // The wrapper drops this camera as a source before the native call, so the drop stands even
      // if the native call then raises an exception.
      wrapper.DeregisterSource(this);
      var ret = CInstantCamera_DeregisterConfiguration(NativeObject, wrapper.NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    /// <summary>
    /// Same flow as RegisterConfiguration, including null handling and wrapper reuse, for image
    /// event handlers.
    /// </summary>
    public void RegisterImageEventHandler(ImageEventHandler imageEventHandler, Enums.RegistrationMode mode, Enums.Cleanup cleanupProcedure)
    {
      if (imageEventHandler == null)
      {
        CInstantCamera_RegisterImageEventHandler(NativeObject, null, System.IntPtr.Zero, mode, cleanupProcedure, out System.IntPtr ex);
        Helpers.PInvoker.HandleExceptions(ex);
      }
      else
      {
        var wrapper = imageEventHandler.GetWrapper<ImageEventHandler.Wrapper>() ?? new ImageEventHandler.Wrapper(imageEventHandler);
        var oldPtr = CInstantCamera_RegisterImageEventHandler(NativeObject, wrapper.Delegates, wrapper.NativeObject, mode, cleanupProcedure, out System.IntPtr ex);
        Helpers.PInvoker.HandleExceptions(ex);
        wrapper.NativeObject = oldPtr;
        wrapper.RegisterSource(this);
      }
    }
    /// <summary>
    /// Same flow as DeregisterConfiguration: false when there is no wrapper, and the source is
    /// dropped before the native call.
    /// </summary>
    public bool DeregisterImageEventHandler(ImageEventHandler imageEventHandler)
    {
      var wrapper = imageEventHandler.GetWrapper<ImageEventHandler.Wrapper>();
      if (wrapper == null) return false;
      wrapper.DeregisterSource(this);
      var ret = CInstantCamera_DeregisterImageEventHandler(NativeObject, wrapper.NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    /// <summary>
    /// Timeouts default to ThrowException; the native bool is returned unchanged.
    /// </summary>
    public bool WaitForFrameTriggerReady(uint timeoutMs, TimeoutHandling timeoutHandling = TimeoutHandling.ThrowException)
    {
      var ret = CInstantCamera_WaitForFrameTriggerReady(NativeObject, timeoutMs, timeoutHandling, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    /// <summary>
    /// The native bool is returned unchanged after the exception check.
    /// </summary>
    public bool CanWaitForFrameTriggerReady()
    {
      var ret = CInstantCamera_CanWaitForFrameTriggerReady(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    /// <summary>
    /// Reports native failures only through HandleExceptions.
    /// </summary>
    public void ExecuteSoftwareTrigger()
    {
      CInstantCamera_ExecuteSoftwareTrigger(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
    }
    /// <summary>
    /// A null context allocates no handle and sends IntPtr.Zero. Otherwise a normal GCHandle keeps
    /// the object alive, and its IntPtr value is what the native side stores.
    /// </summary>
    public void SetCameraContext(object context)
    {
      var h = context is null ? (System.Runtime.InteropServices.GCHandle?)null : System.Runtime.InteropServices.GCHandle.Alloc(context);
      // Storing the handle frees the previous one first. The store happens before the native call,
      // so a native failure still leaves the new handle held here and the old one freed.
      CameraContextHandle = h;
      CInstantCamera_SetCameraContext(NativeObject, h == null ? System.IntPtr.Zero : (System.IntPtr)h, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
    }
    /// <summary>
    /// Returns the managed object only when the pointer stored natively matches the handle held
    /// here. For example, after SetCameraContext(obj) the native side returns the handle's value,
    /// the values match and obj comes back. After SetCameraContext(null), or when the stored
    /// pointer differs, the result is null.
    /// </summary>
    public object GetCameraContext()
    {
      // The handle is read under the lock before the native call, so the comparison uses a single
      // consistent snapshot of it.
      var h = CameraContextHandle;
      var ptr = CInstantCamera_GetCameraContext(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return h != null && h?.IsAllocated == true && ptr == (System.IntPtr)h ? h?.Target : null;
    }
    /// <summary>
    /// Passes false as the second DeviceInfo constructor argument, where GetSfncVersion passes true
    /// to VersionInfo.
    /// </summary>
    public DeviceInfo GetDeviceInfo()
    {
      var ret = CInstantCamera_GetDeviceInfo(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return new DeviceInfo(ret, false);
    }
    /// <summary>
    /// The node map getters wrap the returned pointer in a new INodeMap.Wrapper with false as the
    /// second argument on each call.
    /// </summary>
    public INodeMap GetNodeMap()
    {
      var ret = CInstantCamera_GetNodeMap(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return new INodeMap.Wrapper(ret, false);
    }
    public INodeMap GetTLNodeMap()
    {
      var ret = CInstantCamera_GetTLNodeMap(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return new INodeMap.Wrapper(ret, false);
    }
    public INodeMap GetStreamGrabberNodeMap()
    {
      var ret = CInstantCamera_GetStreamGrabberNodeMap(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return new INodeMap.Wrapper(ret, false);
    }
    public INodeMap GetEventGrabberNodeMap()
    {
      var ret = CInstantCamera_GetEventGrabberNodeMap(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return new INodeMap.Wrapper(ret, false);
    }
    public INodeMap GetInstantCameraNodeMap()
    {
      var ret = CInstantCamera_GetInstantCameraNodeMap(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return new INodeMap.Wrapper(ret, false);
    }
    /// <summary>
    /// Same wrapper-swap pattern as the registration methods, but no source is recorded on the
    /// wrapper. A null factory sends null delegates and a zero pointer; cleanup defaults to Delete.
    /// </summary>
    public void SetBufferFactory(BufferFactory factory, Enums.Cleanup cleanupProcedure = Enums.Cleanup.Delete)
    {
      if (factory != null)
      {
        var wrapper = factory.GetWrapper<BufferFactory.Wrapper>() ?? new BufferFactory.Wrapper(factory);
        var oldPtr = CInstantCamera_SetBufferFactory(NativeObject, wrapper.Delegates, wrapper.NativeObject, cleanupProcedure, out System.IntPtr ex);
        Helpers.PInvoker.HandleExceptions(ex);
        // Runs only after HandleExceptions, so the wrapper takes the returned pointer only when
        // the native call succeeded.
        wrapper.NativeObject = oldPtr;
      }
      else
      {
        CInstantCamera_SetBufferFactory(NativeObject, null, System.IntPtr.Zero, cleanupProcedure, out System.IntPtr ex);
        Helpers.PInvoker.HandleExceptions(ex);
      }
    }
    /// <summary>
    /// The four transport checks each return the native bool directly after the exception check.
    /// </summary>
    public bool IsGigE()
    {
      var ret = CInstantCamera_IsGigE(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    public bool IsUsb()
    {
      var ret = CInstantCamera_IsUsb(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    public bool IsCameraLink()
    {
      var ret = CInstantCamera_IsCameraLink(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    public bool IsCxp()
    {
      var ret = CInstantCamera_IsCxp(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return ret;
    }
    /// <summary>
    /// Passes true as the second VersionInfo constructor argument, where the node map getters pass
    /// false to INodeMap.Wrapper.
    /// </summary>
    public VersionInfo GetSfncVersion()
    {
      var ret = CInstantCamera_GetSfncVersion(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return new VersionInfo(ret, true);
    }
    /// <summary>
    /// Wraps the returned pointer in a new IInstantCameraExtensions.Wrapper on every call.
    /// </summary>
    public IInstantCameraExtensions GetExtensionInterface()
    {
      var ret = CInstantCamera_GetExtensionInterface(NativeObject, out System.IntPtr ex);
      Helpers.PInvoker.HandleExceptions(ex);
      return new IInstantCameraExtensions.Wrapper(ret);
    }
    #endregion

    #region Object lifetime
    /// <summary>
    /// Frees the native camera first and only then releases the context handle, so the native
    /// object never outlives the handle whose value it stores. Resetting through the NativeObject
    /// setter zeroes both the typed field and the base pointer.
    /// </summary>
    private protected override void FreeNativeObject()
    {
      CInstantCamera__Free(NativeObject);
      CameraContextHandle = null;
      NativeObject = System.IntPtr.Zero;
    }
    /// <summary>
    /// Returns the pointer unchanged, so the base and this class hold the same value.
    /// </summary>
    private protected override System.IntPtr CastToParent()
    {
      return NativeObject;
    }
    /// <summary>
    /// The finalizer passes false to Dispose; any cleanup on that path runs through the base class.
    /// </summary>
    ~InstantCamera() { Dispose(false); }
    #endregion
  }
}
