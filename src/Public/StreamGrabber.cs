namespace Basler.Pylon
{
    /// <summary>
    /// Grabs images from an open camera. Results are taken with <see cref="RetrieveResult"/> or,
    /// with <see cref="GrabLoop.ProvidedByInstantCamera"/>, come through <see cref="ImageGrabbed"/>.
    /// </summary>
    public interface IStreamGrabber
    {
        /// <summary>
        /// Raised by Start before and after grabbing starts.
        /// </summary>
        event EventHandler<EventArgs> GrabStarting;
        event EventHandler<EventArgs> GrabStarted;

        /// <summary>
        /// Raised when grabbing stops: by Stop, by closing the camera, or after the last of maxImages.
        /// </summary>
        event EventHandler<EventArgs> GrabStopping;
        event EventHandler<EventArgs> GrabStopped;

        /// <summary>
        /// Raised for every image retrieved. The result is disposed when the handlers return.
        /// </summary>
        event EventHandler<ImageGrabbedEventArgs> ImageGrabbed;

        /// <summary>
        /// Raised when an image could not be grabbed; its result reports the error as well.
        /// </summary>
        event EventHandler<GrabErrorEventArgs> GrabError;

        bool IsGrabbing { get; }

        /// <summary>
        /// Signaled while a result is waiting to be retrieved.
        /// </summary>
        IWaitObject ImageWaitObject { get; }

        /// <summary>
        /// Supplies the buffers grabbed into; null uses the runtime's own. Cannot change while grabbing.
        /// </summary>
        IBufferFactory BufferFactory { get; set; }

        void Start();

        /// <summary>
        /// Grabbing stops by itself after maxImages results were retrieved.
        /// </summary>
        void Start(long maxImages, GrabStrategy strategy = GrabStrategy.OneByOne, GrabLoop grabLoop = GrabLoop.ProvidedByUser);

        void Stop();

        /// <summary>
        /// The next result, or null when none came within timeoutMs (-1: wait forever) and
        /// timeoutHandling is Return, or when grabbing stopped while waiting.
        /// </summary>
        IGrabResult RetrieveResult(int timeoutMs, TimeoutHandling timeoutHandling);
    }

    /// <summary>
    /// The result of the grabbed image, valid while the handlers run.
    /// </summary>
    public class ImageGrabbedEventArgs : EventArgs
    {
        public ImageGrabbedEventArgs(IGrabResult grabResult)
        {
            GrabResult = grabResult;
        }

        public IGrabResult GrabResult { get; }
    }

    /// <summary>
    /// The message of a grab error.
    /// </summary>
    public class GrabErrorEventArgs : EventArgs
    {
        public GrabErrorEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }
}
