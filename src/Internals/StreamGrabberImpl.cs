using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    /// <summary>
    /// The camera's stream grabber: receives the grab events of its instant camera. The grab job
    /// (issue 5) makes it the public IStreamGrabber; until then it only takes the events.
    /// </summary>
    internal class StreamGrabberImpl
    {
        internal void OnGrabStopping()
        {
        }

        internal void OnGrabStopped()
        {
        }

        internal void OnGrabError(string errorMessage)
        {
        }

        internal void OnImageGrabbedNative(GrabResult grabResult)
        {
        }
    }
}
