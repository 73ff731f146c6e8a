/*
 * These tests check conversion, saving, video writing and display of grabbed Mono8 images of W x
 * H. Images are converted to BGRA8 and RGB8 and round-tripped through BMP, and unsupported formats
 * and bad arguments are refused. The AVI file is checked byte by byte: the RIFF header, the frame
 * count, the first movi chunk and the idx1 key-frame flags. The raw video file is checked through
 * its 44-byte header and frame data. Windows are checked through a native export that reports each
 * window's show mode, pixel type and size.
 */
#pragma warning disable CA1416 // the writers and windows are Windows-only in the library; the stand-in runs them here
using System.Text;
using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Native.Helpers;
using Xunit;

namespace Basler.Pylon.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// A Mono8 image has one byte per pixel, so Size = 64 * 48 = 3072 bytes.
        /// </summary>
        private const int W = GrabTests.W, H = GrabTests.H, Size = W * H; // a grabbed Mono8 image

        // The rows of a grabbed Mono8 image in the other order.
        private static byte[] Flipped(IImage image) =>
            Enumerable.Range(0, image.Height).Reverse().SelectMany(y => ((byte[])image.PixelData).Skip(y * image.Width).Take(image.Width)).ToArray();

        // The stand-in's record of a window, in place of a screen.
        [System.Runtime.InteropServices.DllImport("Basler.Pylon.ExternC")]
        private static extern bool StandIn_GetImageWindow(long index, out ShowMode showMode, out PixelType pixelType, out uint width, out uint height);

        /// <summary>
        /// A new GUID for every name keeps tests that run at the same time from sharing a file.
        /// </summary>
        private static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);

        private static string Ascii(byte[] data, int offset, int count) => Encoding.ASCII.GetString(data, offset, count);

        [Fact]
        public void GrabbedMono8ImageConvertsToBgra8AndRgb8()
        {
            using var camera = GrabTests.OpenCamera();
            using var mono = camera.GrabOne(1000);
            var grey = (byte[])mono.PixelData;
            using var converter = new ImageFormatConverter { OutputPixelFormat = PixelType.BGRA8packed };
            var bgra = converter.Convert(mono);
            Assert.Equal((PixelType.BGRA8packed, mono.Width, mono.Height), (bgra.PixelTypeValue, bgra.Width, bgra.Height));
            // Each grey value v becomes the four bytes v, v, v, 255: blue, green and red equal to
            // the grey value, and an opaque alpha.
            Assert.Equal(grey.SelectMany(v => new byte[] { v, v, v, 255 }), (byte[])bgra.PixelData);

            // Into the caller's buffer.
            converter.OutputPixelFormat = PixelType.RGB8packed;
            // GetBufferSizeForConversion sizes the buffer for the current output format, here
            // three bytes per pixel: 3072 * 3 = 9216.
            var rgb = new byte[converter.GetBufferSizeForConversion(mono)];
            converter.Convert(rgb, mono);
            Assert.Equal(grey.SelectMany(v => new[] { v, v, v }), rgb);
        }

        [Fact]
        public void UnsupportedFormatsAreRefused()
        {
            Assert.False(ImageFormatConverter.IsSupportedOutputFormat(PixelType.Mono12));
            Assert.False(ImageFormatConverter.IsSupportedInputFormat(PixelType.Mono12));
            using var converter = new ImageFormatConverter();
            Assert.Throws<ArgumentException>(() => converter.OutputPixelFormat = PixelType.Mono12);
            using var camera = GrabTests.OpenCamera("Mono12");
            using var mono12 = camera.GrabOne(1000);
            // Because Mono12 is not a supported input format, converting a real Mono12 grab throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => converter.Convert(mono12));
        }

        [Fact]
        public void GrabbedImageSavedAsBmpLoadsBack()
        {
            var path = TempFile(".bmp");
            using var camera = GrabTests.OpenCamera();
            using var image = camera.GrabOne(1000);
            ImagePersistence.Save(ImageFileFormat.Bmp, path, image);
            var loaded = ImagePersistence.Load(path);
            Assert.Equal((PixelType.Mono8, image.Width, image.Height, ImageOrientation.TopDown), (loaded.PixelTypeValue, loaded.Width, loaded.Height, loaded.Orientation));
            Assert.Equal((byte[])image.PixelData, (byte[])loaded.PixelData);

            // Saving leaves the image's buffer unpinned: once the image is dropped, it is collected.
            var pixels = LoadedAndSavedAgain(path);
            GC.Collect();
            Assert.False(pixels.IsAlive);
            File.Delete(path);
        }

        /// <summary>
        /// NoInlining keeps the loaded image local to this method, so no variable in the caller
        /// still references it when GC.Collect runs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static WeakReference LoadedAndSavedAgain(string path)
        {
            var image = ImagePersistence.Load(path);
            ImagePersistence.Save(ImageFileFormat.Bmp, path, image);
            return new WeakReference(image.PixelData);
        }

        [Fact]
        public void SavingFailsForAnInvalidImageOrABadQuality()
        {
            var path = TempFile(".bmp");
            // An invalid image reaches native code unattached (ImageAdapter), which refuses it.
            Assert.Throws<ArgumentException>(() => ImagePersistence.Save(ImageFileFormat.Bmp, path, new ImageBuffer()));
            using var camera = GrabTests.OpenCamera();
            using var image = camera.GrabOne(1000);
            // A quality above 100 is out of range, and neither failed save leaves a file behind.
            Assert.Throws<ArgumentOutOfRangeException>(() => ImagePersistence.Save(ImageFileFormat.Bmp, path, image, quality: 101));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void AviWriterWritesTenGrabbedFrames()
        {
            var path = TempFile(".avi");
            byte[] first = null;
            using var camera = GrabTests.OpenCamera();
            using (var writer = new AviWriter())
            {
                // The writer is opened for 25 frames per second and Mono8 images of W x H, with
                // default compression options.
                writer.Open(path, 25, PixelType.Mono8, W, H, compressionOptions: new AviCompressionOptions());
                for (int i = 0; i < 10; i++)
                {
                    using var frame = camera.GrabOne(1000);
                    Assert.False(writer.CanAddWithoutConversion(frame)); // stored bottom-up
                    // The first frame is kept with its rows flipped, because the file stores rows
                    // bottom-up.
                    first ??= Flipped(frame);
                    writer.Add(frame);
                }
                writer.Close();
                // Ten images of 3072 bytes each give 30720 bytes of image data.
                Assert.Equal((10L, 10L * Size), (writer.GetCountOfAddedImages(), writer.GetImageDataBytesWritten()));
            }
            var file = File.ReadAllBytes(path);
            File.Delete(path);
            // In the RIFF header, the size field counts every byte after its own first 8 bytes.
            Assert.Equal(("RIFF", file.Length - 8, "AVI "), (Ascii(file, 0, 4), BitConverter.ToInt32(file, 4), Ascii(file, 8, 4)));
            Assert.Equal(10, BitConverter.ToInt32(file, 48)); // avih total frames
            // This finds the offset of the movi tag. The first chunk follows it: a 4-byte id, a
            // 4-byte size, then the frame data.
            int movi = Encoding.ASCII.GetString(file).IndexOf("movi");
            Assert.Equal(("00db", Size), (Ascii(file, movi + 4, 4), BitConverter.ToInt32(file, movi + 8)));
            Assert.Equal(first, file[(movi + 12)..(movi + 12 + Size)]);
            // idx1 closes the file: with the default options a key frame starts every 20 frames, so only the first is one.
            var keyFlags = Enumerable.Range(0, 10).Select(i => BitConverter.ToInt32(file, file.Length - 160 + 16 * i + 4));
            Assert.Equal(new[] { 0x10, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, keyFlags);
        }

        [Fact]
        public void AviWriterRefusesASecondOpenAndWrongSizes()
        {
            var path = TempFile(".avi");
            using var camera = GrabTests.OpenCamera();
            using var frame = camera.GrabOne(1000);
            using (var writer = new AviWriter())
            {
                // The writer is opened at half width, so a full grabbed frame does not fit.
                writer.Open(path, 25, PixelType.Mono8, W / 2, H);
                Assert.Throws<InvalidOperationException>(() => writer.Open(path, 25, PixelType.Mono8, W / 2, H));
                Assert.Throws<ArgumentException>(() => writer.Add(frame));
                // 16 bytes is far less than W / 2 * H = 1536, so this add is refused.
                Assert.Throws<ArgumentException>(() => writer.Add(new byte[16], PixelType.Mono8, W / 2, H, 0, ImageOrientation.BottomUp));
                // Exactly Size / 2 = 1536 bytes matches the opened size and is accepted.
                writer.Add(new byte[Size / 2], PixelType.Mono8, W / 2, H, 0, ImageOrientation.BottomUp);
                Assert.Equal(1, writer.GetCountOfAddedImages());
            }
            File.Delete(path);
        }

        [Fact]
        public void VideoWriterWritesGrabbedFrames()
        {
            var path = TempFile(".video");
            byte[] first = null;
            Assert.True(VideoWriter.IsSupported());
            using var camera = GrabTests.OpenCamera();
            using (var writer = new VideoWriter())
            {
                writer.SetParameter(W, H, PixelType.Mono8, 25, 90);
                writer.Open(path);
                for (int i = 0; i < 3; i++)
                {
                    using var frame = camera.GrabOne(1000);
                    first ??= (byte[])frame.PixelData;
                    writer.Add(frame);
                }
                Assert.True(writer.IsOpen());
                writer.Close();
                Assert.False(writer.IsOpen());
            }
            var file = File.ReadAllBytes(path);
            File.Delete(path);
            // The header is read as an 8-byte tag, the width at offset 8, the height at offset 12,
            // and the frame count as a 64-bit value at offset 36.
            Assert.Equal(("RAWVIDEO", W, H, 3L), (Ascii(file, 0, 8), BitConverter.ToInt32(file, 8), BitConverter.ToInt32(file, 12), BitConverter.ToInt64(file, 36)));
            // A 44-byte header plus three frames of 3072 bytes gives 44 + 9216 = 9260 bytes.
            Assert.Equal(44 + 3 * Size, file.Length);
            // Unlike the AVI file, the first frame is stored as grabbed, top-down, right after the
            // header.
            Assert.Equal(first, file[44..(44 + Size)]);
        }

        [Fact]
        public void GrabbedImageIsShownInAWindow()
        {
            using var camera = GrabTests.OpenCamera();
            using var image = camera.GrabOne(1000);
            PylonImageWindow.DisplayImage(0, image);
            // The export reports window 0 as shown with the image's pixel type and size.
            Assert.True(StandIn_GetImageWindow(0, out var mode, out var type, out var width, out var height));
            Assert.Equal((ShowMode.Show, PixelType.Mono8, (uint)W, (uint)H), (mode, type, width, height));
            using (var window = new PylonImageWindow())
                window.Attach(0); // disposed attached, it closes window 0 again
        }

        [Fact]
        public void WindowsFollowAttachDetachAndCloseRules()
        {
            using var a = new PylonImageWindow();
            using var b = new PylonImageWindow();
            // A window that is not attached has a zero handle.
            Assert.Equal(IntPtr.Zero, a.GetWindowHandle());
            a.Attach(1);
            Assert.NotEqual(IntPtr.Zero, a.GetWindowHandle());
            // Only one object may be attached to a window index at a time.
            Assert.Throws<InvalidOperationException>(() => b.Attach(1));
            a.Show();
            Assert.True(StandIn_GetImageWindow(1, out var mode, out _, out _, out _));
            Assert.Equal(ShowMode.Show, mode);
            // Detach returns the index it was attached to. A second Detach throws because nothing
            // is attached any more.
            Assert.Equal(1ul, a.Detach());
            Assert.Throws<InvalidOperationException>(() => a.Detach());
            b.Attach(1);
            // Close returns true the first time and false when the window is already closed.
            Assert.True(b.Close());
            Assert.False(b.Close());
        }
    }
}
