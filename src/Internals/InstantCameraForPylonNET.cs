/*
 * Adapts a native InstantCamera grab engine to the managed Camera and StreamGrabberImpl objects.
 * The constructor installs the supplied external lock and registers two private handlers that
 * forward native callbacks. Device removal goes to the Camera, while grab stop, stopped and error
 * notices and grabbed images go to whichever stream grabber SetStreamGrabber last set. Every
 * forward is null-conditional, so callbacks arriving before a stream grabber is set or after it is
 * cleared are dropped. Dispose unregisters both handlers before disposing them.
 */
using Basler.Pylon.Internals.Enums;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    // An automatic grab engine class used by the PylonDevice class.
    internal class InstantCameraForPylonNET : InstantCamera
    {
        #region Constructors

        public InstantCameraForPylonNET(Camera camera, ExternalLock externalLock)
        {
            _camera = camera;
            GetExtensionInterface().SetExternalLock(externalLock);
            GetExtensionInterface().SetStopAcquisitionFromGrabLoopThread(false);

            // Register our internal event hander objects
            _configurationEventHandler.Camera = camera;
            // Camera is assigned before registration, so removal callbacks delivered once the
            // handler is registered can reach it.
            RegisterConfiguration(_configurationEventHandler, RegistrationMode.ReplaceAll, Cleanup.None);
            RegisterImageEventHandler(_imageEventHandler, RegistrationMode.ReplaceAll, Cleanup.None);
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Both handlers and _streamGrabberImpl are updated together. Passing null detaches them,
        /// so later grab callbacks are ignored.
        /// </summary>
        public void SetStreamGrabber(StreamGrabberImpl streamGrabber)
        {
            _configurationEventHandler.StreamGrabber = streamGrabber;
            _imageEventHandler.StreamGrabber = streamGrabber;

            _streamGrabberImpl = streamGrabber;
        }

        #endregion

        #region Disposing

        /// <summary>
        /// The handlers are unregistered before they are disposed, and the _disposed guard makes
        /// later calls no-ops.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Unregister event handler objects.
                RegisterConfiguration(null, RegistrationMode.ReplaceAll, Cleanup.None);
                RegisterImageEventHandler(null, RegistrationMode.ReplaceAll, Cleanup.None);

                // Unregister our stream grabber.
                SetStreamGrabber(null);
                // Registered with Cleanup.None, so native code never destroys them: free their proxies here.
                _configurationEventHandler.Dispose();
                _imageEventHandler.Dispose();
                _configurationEventHandler = null;
                _imageEventHandler = null;
                _streamGrabberImpl = null;

                base.Dispose(disposing);
                _disposed = true;
            }
        }

        #endregion

        #region Member Variables

        // Managed PylonDevice reference which is owning us.
        protected Camera _camera;

        // Internal callback implementations.
        private ConfigurationEventHandlerForPylonNET _configurationEventHandler = new ConfigurationEventHandlerForPylonNET();
        private ImageEventHandlerForPylonNET _imageEventHandler = new ImageEventHandlerForPylonNET();
        /// <summary>
        /// Kept alongside the handlers' copies so that SetStreamGrabber and Dispose can clear it.
        /// </summary>
        StreamGrabberImpl _streamGrabberImpl;
        private bool _disposed = false;

        #endregion

        #region Internal Event Handler - Configuration

        // Custom configuration event handler class converting to an IL friendly .NET compatible format
        private class ConfigurationEventHandlerForPylonNET : ConfigurationEventHandler
        {
            #region Properties

            public StreamGrabberImpl StreamGrabber { get; set; }
            public Camera Camera { get; set; }

            #endregion

            /// <summary>
            /// The native device-removal notice becomes Camera.OnConnectionLost, and it is dropped
            /// if Camera was never set.
            /// </summary>
            public override void OnCameraDeviceRemoved(InstantCamera instantCamera)
            {
                Camera?.OnConnectionLost();
            }

            /// <summary>
            /// The grab notices map one to one onto the stream grabber's OnGrabStopping,
            /// OnGrabStopped and OnGrabError.
            /// </summary>
            public override void OnGrabStop(InstantCamera instantCamera)
            {
                StreamGrabber?.OnGrabStopping();
            }

            public override void OnGrabStopped(InstantCamera instantCamera)
            {
                StreamGrabber?.OnGrabStopped();
            }

            public override void OnGrabError(InstantCamera instantCamera, string errorMessage)
            {
                StreamGrabber?.OnGrabError(errorMessage);
            }
        }

        #endregion

        #region Internal Event Handler - Image Handler

        // Custom image event handler class converting to an Il friendly .NET compatible format
        private class ImageEventHandlerForPylonNET : ImageEventHandler
        {
            #region Properties

            public StreamGrabberImpl StreamGrabber { get; set; }

            #endregion

            /// <summary>
            /// Hands each grabbed result straight to the stream grabber's OnImageGrabbedNative.
            /// Without a grabber set, the result is not forwarded.
            /// </summary>
            public override void OnImageGrabbed(InstantCamera instantCamera, GrabResult grabResult)
            {
                StreamGrabber?.OnImageGrabbedNative(grabResult);
            }
        }

        #endregion
    }
}
