/*
 * These tests check FileAdapterStream on a camera's UserData file. Bytes written in Write mode
 * read back unchanged, and a read-only stream refuses writes. Only one stream per camera may be
 * open at a time. Constructing a stream on a camera that is not open throws IOException and leaves
 * the camera free to be opened and used afterwards.
 */
using Xunit;

namespace Basler.Pylon.Tests
{
    public class FileTests
    {
        private const string FileName = "UserData";

        [Fact]
        public void WrittenBytesReadBack()
        {
            byte[] data = { 1, 2, 3, 250, 0, 7 };
            using var camera = new Camera();
            camera.Open();
            using (var file = new FileAdapterStream(camera, FileName, FileAccess.Write))
            {
                file.Write(data, 0, data.Length);
            }
            using (var file = new FileAdapterStream(camera, FileName, FileAccess.Read))
            {
                var read = new MemoryStream();
                // A copy buffer of 4 bytes makes the 6 written bytes arrive in two reads, 4 bytes
                // and then 2, so reads that return less than a full buffer are covered too.
                file.CopyTo(read, 4);
                Assert.Equal(data, read.ToArray());
                Assert.Throws<NotSupportedException>(() => file.Write(data, 0, 1));
            }
            new FileAdapterStream(camera, FileName, FileAccess.Write).Dispose(); // empty again, as the camera's file started
        }

        [Fact]
        public void SecondOpenOnTheSameCameraFails()
        {
            using var camera = new Camera();
            camera.Open();
            using var file = new FileAdapterStream(camera, FileName, FileAccess.Read);
            // The read stream is still open, so a second stream on the same camera throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new FileAdapterStream(camera, FileName, FileAccess.Write));
        }

        [Fact]
        public void ClosedCameraFailsAndStaysFree()
        {
            using var camera = new Camera();
            // Before Open the constructor throws IOException, and it holds nothing afterwards, so
            // the stream opened after Open succeeds.
            Assert.Throws<IOException>(() => new FileAdapterStream(camera, FileName, FileAccess.Read));
            camera.Open();
            using var file = new FileAdapterStream(camera, FileName, FileAccess.Read);
            Assert.True(file.CanRead);
        }
    }
}
