using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Constants;
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon
{
    /// <summary>
    /// A camera: its device is created when the camera is made and opened by <see cref="Open"/>.
    /// Its <see cref="Parameters"/> hold the groups Device (the default for plain names), TL,
    /// StreamGrabber, EventGrabber and InstantCamera ("@TL/Name"), usable while it is open.
    /// </summary>
    public class Camera : IComparable, IDisposable
    {
        private static readonly string[] _groups = { "Device", "TL", "StreamGrabber", "EventGrabber", "InstantCamera" };

        private readonly AutoInitRelease _autoInitRelease;
        private readonly ObjectStateTracker _state;
        private readonly InstantCameraLockProvider _lockProvider;
        private readonly InstantCameraForPylonNET _instantCamera;
        private readonly StreamGrabberImpl _streamGrabber;
        private readonly GenApiParameterCollection _parameters;

        /// <summary>
        /// The first camera found.
        /// </summary>
        public Camera()
            : this(null)
        {
        }

        /// <summary>
        /// The camera that cameraInfo (from enumeration) describes; null takes the first camera found.
        /// </summary>
        public Camera(ICameraInfo cameraInfo)
        {
            if (cameraInfo != null && !(cameraInfo is CameraInfoImpl))
            {
                throw new ArgumentException("The camera info does not come from camera enumeration.", nameof(cameraInfo));
            }
            _autoInitRelease = new AutoInitRelease();
            _state = new ObjectStateTracker(this);
            _lockProvider = new InstantCameraLockProvider(ChangeLockState);
            _instantCamera = new InstantCameraForPylonNET(this, _lockProvider);
            _streamGrabber = new StreamGrabberImpl(_instantCamera, _state);
            try
            {
                IPylonDevice device;
                using (var factory = new Internals.Native.TlFactory())
                {
                    device = cameraInfo == null ? factory.CreateFirstDevice() : factory.CreateDevice(((CameraInfoImpl)cameraInfo).GetDeviceInfo());
                }
                CameraInfo = cameraInfo ?? new CameraInfoImpl(new DeviceInfo(device.GetDeviceInfo()));
                _instantCamera.Attach(device, Cleanup.Delete);
                _instantCamera.SetStreamGrabber(_streamGrabber);
            }
            catch
            {
                _instantCamera.Dispose();
                _lockProvider.Dispose();
                _autoInitRelease.Dispose();
                throw;
            }
            _state.Name = CameraInfo[Key.FullNameKey];
            _parameters = new GenApiParameterCollection(_state);
            foreach (string group in _groups)
            {
                _parameters.AnnounceWrapper(group, true);
            }
        }

        /// <summary>
        /// Raised when the camera's device is removed.
        /// </summary>
        public event EventHandler<EventArgs> ConnectionLost;

        public ICameraInfo CameraInfo { get; }

        public IParameterCollection Parameters => _parameters;

        public IStreamGrabber StreamGrabber => _streamGrabber;

        public bool IsOpen => _state.ObjectState == State.Open;

        /// <summary>
        /// The device node map, for opening files on the camera.
        /// </summary>
        internal INodeMap DeviceNodeMap
        {
            get
            {
                RaiseExceptionIfDisposed();
                return _instantCamera.GetNodeMap();
            }
        }

        public void Open()
        {
            lock (_state)
            {
                RaiseExceptionIfDisposed();
                if (IsOpen)
                    return;
                _instantCamera.Open();
                _state.ObjectState = State.Open;
                _parameters.Attach("Device", _instantCamera.GetNodeMap());
                _parameters.Attach("TL", _instantCamera.GetTLNodeMap());
                _parameters.Attach("StreamGrabber", _instantCamera.GetStreamGrabberNodeMap());
                _parameters.Attach("EventGrabber", _instantCamera.GetEventGrabberNodeMap());
                _parameters.Attach("InstantCamera", _instantCamera.GetInstantCameraNodeMap());
            }
        }

        public void Close()
        {
            // Outside the lock: a grab loop thread may need it to finish.
            _streamGrabber.Stop();
            lock (_state)
            {
                RaiseExceptionIfDisposed();
                if (!IsOpen)
                    return;
                _parameters.DetachAll();
                _state.ObjectState = State.Closed;
                _instantCamera.Close();
            }
        }

        /// <summary>
        /// Grabs one image with an open camera that is not grabbing; throws when none came within
        /// timeoutMs.
        /// </summary>
        public IGrabResult GrabOne(int timeoutMs)
        {
            return _streamGrabber.GrabOne(timeoutMs);
        }

        /// <summary>
        /// Executes TriggerSoftware: with TriggerMode On it makes the grabbing camera take one image.
        /// </summary>
        public void ExecuteSoftwareTrigger()
        {
            _instantCamera.ExecuteSoftwareTrigger();
        }

        /// <summary>
        /// True when the grabbing camera can take a frame trigger within timeoutMs; throws otherwise.
        /// </summary>
        public bool WaitForFrameTriggerReady(int timeoutMs)
        {
            return _instantCamera.WaitForFrameTriggerReady((uint)timeoutMs);
        }

        public bool CanWaitForFrameTriggerReady()
        {
            return _instantCamera.CanWaitForFrameTriggerReady();
        }

        /// <summary>
        /// Orders cameras by their full name.
        /// </summary>
        public int CompareTo(object obj)
        {
            return obj is Camera other
                ? string.CompareOrdinal(_state.Name, other._state.Name)
                : throw new ArgumentException("The object is not a camera.", nameof(obj)).SetExceptionSource(_state.Name);
        }

        public void Dispose()
        {
            _streamGrabber.Stop();
            lock (_state)
            {
                if (_state.ObjectState == State.Disposed)
                    return;
                Close();
                _state.ObjectState = State.Disposed;
                _parameters.Dispose();
                _instantCamera.Dispose();
                _lockProvider.Dispose();
                _autoInitRelease.Dispose();
            }
            GC.SuppressFinalize(this);
        }

        internal void OnConnectionLost()
        {
            ConnectionLost?.Invoke(this, EventArgs.Empty);
        }

        // The instant camera locks the same object as the parameters.
        private void ChangeLockState(bool acquire)
        {
            if (acquire)
                Monitor.Enter(_state);
            else
                Monitor.Exit(_state);
        }

        private void RaiseExceptionIfDisposed()
        {
            if (_state.ObjectState == State.Disposed)
            {
                throw new ObjectDisposedException(_state.Name, "The camera has been disposed.").SetExceptionSource(_state.Name);
            }
        }
    }
}
