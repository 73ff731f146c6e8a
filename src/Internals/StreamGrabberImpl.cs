using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    /// <summary>
    /// The camera's stream grabber over its instant camera, whose grab events it receives and raises.
    /// Nothing here holds the camera's lock while native code waits: a grab loop thread may need it.
    /// </summary>
    internal class StreamGrabberImpl : IStreamGrabber
    {
        private readonly InstantCamera _instantCamera;
        private readonly ObjectStateTracker _state;
        private IBufferFactory _bufferFactory;

        internal StreamGrabberImpl(InstantCamera instantCamera, ObjectStateTracker state)
        {
            _instantCamera = instantCamera;
            _state = state;
        }

        public event EventHandler<EventArgs> GrabStarting;
        public event EventHandler<EventArgs> GrabStarted;
        public event EventHandler<EventArgs> GrabStopping;
        public event EventHandler<EventArgs> GrabStopped;
        public event EventHandler<ImageGrabbedEventArgs> ImageGrabbed;
        public event EventHandler<GrabErrorEventArgs> GrabError;

        public bool IsGrabbing => _state.ObjectState != State.Disposed && _instantCamera.IsGrabbing();

        public IWaitObject ImageWaitObject => _instantCamera.GetGrabResultWaitObject();

        public IBufferFactory BufferFactory
        {
            get => _bufferFactory;
            set
            {
                // Native code destroys the factory (Cleanup.Delete) once it is replaced and its last buffer is back.
                _instantCamera.SetBufferFactory(value == null ? null : new NativeBufferFactory(value, new BufferReleaser()), Cleanup.Delete);
                _bufferFactory = value;
            }
        }

        public void Start()
        {
            Start(() => _instantCamera.StartGrabbing());
        }

        public void Start(long maxImages, GrabStrategy strategy = GrabStrategy.OneByOne, GrabLoop grabLoop = GrabLoop.ProvidedByUser)
        {
            Start(() => _instantCamera.StartGrabbing(maxImages, strategy, grabLoop));
        }

        public void Stop()
        {
            if (IsGrabbing)
                _instantCamera.StopGrabbing();
        }

        public IGrabResult RetrieveResult(int timeoutMs, TimeoutHandling timeoutHandling)
        {
            return Grab(result => _instantCamera.RetrieveResult((uint)timeoutMs, result, timeoutHandling));
        }

        internal IGrabResult GrabOne(int timeoutMs)
        {
            RaiseExceptionIfNotOpen();
            return Grab(result => _instantCamera.GrabOne((uint)timeoutMs, result));
        }

        internal void OnGrabStopping()
        {
            GrabStopping?.Invoke(this, EventArgs.Empty);
        }

        internal void OnGrabStopped()
        {
            GrabStopped?.Invoke(this, EventArgs.Empty);
        }

        internal void OnGrabError(string errorMessage)
        {
            GrabError?.Invoke(this, new GrabErrorEventArgs(errorMessage));
        }

        /// <summary>
        /// The native side hands over a result of its own for the event; it is released afterwards.
        /// </summary>
        internal void OnImageGrabbedNative(GrabResult grabResult)
        {
            using var result = new GrabResultImpl(grabResult);
            ImageGrabbed?.Invoke(this, new ImageGrabbedEventArgs(result));
        }

        private void Start(Action startGrabbing)
        {
            RaiseExceptionIfNotOpen();
            GrabStarting?.Invoke(this, EventArgs.Empty);
            startGrabbing();
            GrabStarted?.Invoke(this, EventArgs.Empty);
        }

        // Native grabbing would open the device behind the camera's back.
        private void RaiseExceptionIfNotOpen()
        {
            if (_state.ObjectState != State.Open)
                throw new InvalidOperationException("The camera is not open.").SetExceptionSource(_state.Name);
        }

        private static IGrabResult Grab(Func<GrabResult, bool> grab)
        {
            var result = new GrabResult();
            if (grab(result))
                return new GrabResultImpl(result);
            result.Dispose();
            return null;
        }
    }
}
