using Basler.Pylon.Internals.Native;

namespace Basler.Pylon
{
    /// <summary>
    /// A file on an open camera, read or written as a stream. Only one file per camera can be open
    /// at a time; disposing the stream closes the file. The stream cannot seek.
    /// </summary>
    public class FileAdapterStream : Stream
    {
        private const string _exceptionSource = "FileAdapterStream";
        private Camera _camera;
        private InputDevFileStream _input;
        private OutputDevFileStream _output;

        /// <summary>
        /// Opens fileName on the camera for reading (<see cref="FileAccess.Read"/>) or for writing
        /// (<see cref="FileAccess.Write"/>, which empties the file first).
        /// </summary>
        /// <exception cref="InvalidOperationException">A file is already open on the camera.</exception>
        /// <exception cref="IOException">The camera is not open or has no file of that name.</exception>
        public FileAdapterStream(Camera camera, string fileName, FileAccess access)
        {
            if (access == FileAccess.ReadWrite)
            {
                throw new ArgumentException("A camera file is opened either for reading or for writing.", nameof(access)).SetExceptionSource(_exceptionSource);
            }
            FileAdapterStreamList.Add(camera, fileName);
            try
            {
                bool isOpen;
                if (access == FileAccess.Read)
                {
                    _input = new InputDevFileStream();
                    _input.Open(camera.DeviceNodeMap, fileName);
                    isOpen = _input.IsOpen();
                }
                else
                {
                    _output = new OutputDevFileStream();
                    _output.Open(camera.DeviceNodeMap, fileName);
                    isOpen = _output.IsOpen();
                }
                if (!isOpen)
                {
                    throw new IOException($"Could not open the file '{fileName}' on the camera.").SetExceptionSource(_exceptionSource);
                }
            }
            catch
            {
                _input?.Dispose();
                _output?.Dispose();
                FileAdapterStreamList.Remove(camera);
                throw;
            }
            _camera = camera;
        }

        public override bool CanRead => _input != null;

        public override bool CanWrite => _output != null;

        public override bool CanSeek => false;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Reads up to count bytes; returns 0 at the end of the file.
        /// </summary>
        public override unsafe int Read(byte[] buffer, int offset, int count)
        {
            ValidateBufferArguments(buffer, offset, count);
            InputDevFileStream input = Opened(_input);
            if (count == 0)
                return 0;
            fixed (byte* data = buffer)
            {
                input.Read((IntPtr)(data + offset), count);
            }
            return (int)input.Count();
        }

        public override unsafe void Write(byte[] buffer, int offset, int count)
        {
            ValidateBufferArguments(buffer, offset, count);
            OutputDevFileStream output = Opened(_output);
            if (count == 0)
                return;
            fixed (byte* data = buffer)
            {
                output.Write((IntPtr)(data + offset), count);
            }
            if (output.HasFailed())
            {
                throw new IOException("Could not write to the file on the camera.").SetExceptionSource(_exceptionSource);
            }
        }

        public override void Flush()
        {
            _output?.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing && _camera != null)
            {
                try
                {
                    _input?.Close();
                    _output?.Close();
                }
                finally
                {
                    _input?.Dispose();
                    _output?.Dispose();
                    _input = null;
                    _output = null;
                    FileAdapterStreamList.Remove(_camera);
                    _camera = null;
                }
            }
            base.Dispose(disposing);
        }

        // The native stream for this direction, refusing a disposed stream or the other direction.
        private T Opened<T>(T stream) where T : class
        {
            if (_camera == null)
            {
                throw new ObjectDisposedException(_exceptionSource).SetExceptionSource(_exceptionSource);
            }
            return stream ?? throw new NotSupportedException("The file is open for the other direction.").SetExceptionSource(_exceptionSource);
        }
    }
}
