using Basler.Pylon.Internals;

namespace Basler.Pylon
{
    /// <summary>
    /// Writes images to a video file.
    /// </summary>
    public class VideoWriter : IDisposable
    {
        private readonly Internals.Native.VideoWriter _wrapped = new Internals.Native.VideoWriter();

        /// <summary>True if video files can be written here.</summary>
        public static bool IsSupported()
        {
            return Internals.Native.VideoWriter.IsSupported();
        }

        /// <summary>Sets the size and pixel format of the images, the playback rate and the quality; before Open.</summary>
        public void SetParameter(int width, int height, PixelType inputPixelType, double framesPerSecondPlayback, int quality)
        {
            _wrapped.SetParameter((uint)width, (uint)height, inputPixelType, framesPerSecondPlayback, (uint)quality);
        }

        /// <summary>Creates the file.</summary>
        public void Open(string fileName)
        {
            _wrapped.Open(fileName);
        }

        /// <summary>True between Open and Close.</summary>
        public bool IsOpen()
        {
            return _wrapped.IsOpen();
        }

        /// <summary>Adds an image of the size set.</summary>
        public void Add(IImage image)
        {
            ImageBuffer.OnNative(image, nameof(VideoWriter), native => _wrapped.Add(native));
        }

        /// <summary>Finishes the file.</summary>
        public void Close()
        {
            _wrapped.Close();
        }

        /// <summary>Frees the native writer; an open file is finished.</summary>
        public void Dispose()
        {
            _wrapped.Dispose();
        }
    }
}
