#pragma warning disable CA1416 // the writers and windows are Windows-only in the library; the stand-in runs them here
using System.Text;
using Basler.Pylon;
using Basler.Pylon.Internals;
using Basler.Pylon.Internals.Native.Helpers;
using Xunit;

namespace Basler.Pylon.Tests
{
    public class ImageTests
    {
        // A Mono8 image whose pixel i holds i * 10.
        private static ImageBuffer Mono(int width, int height, ImageOrientation orientation = ImageOrientation.TopDown)
        {
            var image = new ImageBuffer();
            image.Reset(PixelType.Mono8, width, height, orientation);
            var data = (byte[])image.PixelData;
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i * 10);
            return image;
        }

        // The rows of a Mono8 image in the other order.
        private static byte[] Flipped(ImageBuffer image) =>
            Enumerable.Range(0, image.Height).Reverse().SelectMany(y => ((byte[])image.PixelData).Skip(y * image.Width).Take(image.Width)).ToArray();

        private static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);

        private static string Ascii(byte[] data, int offset, int count) => Encoding.ASCII.GetString(data, offset, count);

        [Fact]
        public void ConvertsMono8ToBgra8AndRgb8()
        {
            var mono = Mono(4, 2);
            using var converter = new ImageFormatConverter { OutputPixelFormat = PixelType.BGRA8packed };
            var bgra = converter.Convert(mono);
            Assert.Equal((PixelType.BGRA8packed, 4, 2), (bgra.PixelTypeValue, bgra.Width, bgra.Height));
            Assert.Equal(new byte[] { 30, 30, 30, 255 }, ((byte[])bgra.PixelData)[12..16]);

            // Into the caller's buffer; a bottom-up source comes out top-down.
            var bottomUp = Mono(4, 2, ImageOrientation.BottomUp);
            converter.OutputPixelFormat = PixelType.RGB8packed;
            var rgb = new byte[converter.GetBufferSizeForConversion(bottomUp)];
            converter.Convert(rgb, bottomUp);
            Assert.Equal(Flipped(bottomUp).SelectMany(v => new[] { v, v, v }), rgb);
        }

        [Fact]
        public void UnsupportedFormatsAreRefused()
        {
            Assert.False(ImageFormatConverter.IsSupportedOutputFormat(PixelType.Mono12));
            Assert.False(ImageFormatConverter.IsSupportedInputFormat(PixelType.YUV422packed));
            using var converter = new ImageFormatConverter();
            Assert.Throws<ArgumentException>(() => converter.OutputPixelFormat = PixelType.Mono12);
            var yuv = new ImageBuffer();
            yuv.Reset(PixelType.YUV422packed, 4, 2);
            Assert.Throws<ArgumentException>(() => converter.Convert(yuv));
        }

        [Fact]
        public void SavesBmpAndLoadsItBack()
        {
            var path = TempFile(".bmp");
            var image = Mono(5, 3); // rows padded to 4 bytes in the file
            ImagePersistence.Save(ImageFileFormat.Bmp, path, image);
            var loaded = ImagePersistence.Load(path);
            File.Delete(path);
            Assert.Equal((PixelType.Mono8, 5, 3, ImageOrientation.TopDown), (loaded.PixelTypeValue, loaded.Width, loaded.Height, loaded.Orientation));
            Assert.Equal((byte[])image.PixelData, (byte[])loaded.PixelData);
        }

        [Fact]
        public void SavingFailsForAnInvalidImageAnotherFormatOrABadQuality()
        {
            var path = TempFile(".bmp");
            // An invalid image reaches native code unattached (ImageAdapter), which refuses it.
            Assert.Throws<ArgumentException>(() => ImagePersistence.Save(ImageFileFormat.Bmp, path, new ImageBuffer()));
            Assert.Throws<ArgumentException>(() => ImagePersistence.Save(ImageFileFormat.Png, path, Mono(4, 2)));
            Assert.Throws<ArgumentOutOfRangeException>(() => ImagePersistence.Save(ImageFileFormat.Bmp, path, Mono(4, 2), quality: 101));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void AviWriterWritesTenFrames()
        {
            var path = TempFile(".avi");
            var frame = Mono(8, 4);
            using (var writer = new AviWriter())
            {
                writer.Open(path, 25, PixelType.Mono8, 8, 4, compressionOptions: new AviCompressionOptions());
                Assert.False(writer.CanAddWithoutConversion(frame)); // stored bottom-up
                for (int i = 0; i < 10; i++)
                    writer.Add(frame);
                writer.Close();
                Assert.Equal((10L, 320L), (writer.GetCountOfAddedImages(), writer.GetImageDataBytesWritten()));
            }
            var file = File.ReadAllBytes(path);
            File.Delete(path);
            Assert.Equal(("RIFF", file.Length - 8, "AVI "), (Ascii(file, 0, 4), BitConverter.ToInt32(file, 4), Ascii(file, 8, 4)));
            Assert.Equal(10, BitConverter.ToInt32(file, 48)); // avih total frames
            int movi = Encoding.ASCII.GetString(file).IndexOf("movi");
            Assert.Equal(("00db", 32), (Ascii(file, movi + 4, 4), BitConverter.ToInt32(file, movi + 8)));
            Assert.Equal(Flipped(frame), file[(movi + 12)..(movi + 44)]);
            // idx1 closes the file: with the default options a key frame starts every 20 frames, so only the first is one.
            var keyFlags = Enumerable.Range(0, 10).Select(i => BitConverter.ToInt32(file, file.Length - 160 + 16 * i + 4));
            Assert.Equal(new[] { 0x10, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, keyFlags);
        }

        [Fact]
        public void AviWriterRefusesASecondOpenAndWrongSizes()
        {
            var path = TempFile(".avi");
            using (var writer = new AviWriter())
            {
                writer.Open(path, 25, PixelType.Mono8, 8, 4);
                Assert.Throws<InvalidOperationException>(() => writer.Open(path, 25, PixelType.Mono8, 8, 4));
                Assert.Throws<ArgumentException>(() => writer.Add(Mono(4, 4)));
                Assert.Throws<ArgumentException>(() => writer.Add(new byte[16], PixelType.Mono8, 8, 4, 0, ImageOrientation.BottomUp));
                writer.Add(new byte[32], PixelType.Mono8, 8, 4, 0, ImageOrientation.BottomUp);
                Assert.Equal(1, writer.GetCountOfAddedImages());
            }
            File.Delete(path);
        }

        [Fact]
        public void VideoWriterWritesFrames()
        {
            var path = TempFile(".video");
            var frame = Mono(8, 4, ImageOrientation.BottomUp);
            Assert.True(VideoWriter.IsSupported());
            using (var writer = new VideoWriter())
            {
                writer.SetParameter(8, 4, PixelType.Mono8, 25, 90);
                writer.Open(path);
                for (int i = 0; i < 3; i++)
                    writer.Add(frame);
                Assert.True(writer.IsOpen());
                writer.Close();
                Assert.False(writer.IsOpen());
            }
            var file = File.ReadAllBytes(path);
            File.Delete(path);
            Assert.Equal(("RAWVIDEO", 8, 4, 3L), (Ascii(file, 0, 8), BitConverter.ToInt32(file, 8), BitConverter.ToInt32(file, 12), BitConverter.ToInt64(file, 36)));
            Assert.Equal(44 + 3 * 32, file.Length);
            Assert.Equal(Flipped(frame), file[44..76]); // stored top-down
        }

        [Fact]
        public void DisplaysAnImageInAWindow()
        {
            PylonImageWindow.DisplayImage(0, Mono(8, 4));
            Assert.Throws<ArgumentException>(() => PylonImageWindow.DisplayImage(0, new ImageBuffer()));
            Assert.Throws<ArgumentOutOfRangeException>(() => PylonImageWindow.DisplayImage(-1, Mono(8, 4)));
        }

        [Fact]
        public void WindowsFollowAttachDetachAndCloseRules()
        {
            using var a = new PylonImageWindow();
            using var b = new PylonImageWindow();
            Assert.Equal(IntPtr.Zero, a.GetWindowHandle());
            Assert.Throws<InvalidOperationException>(() => a.Show());
            a.Attach(1);
            Assert.NotEqual(IntPtr.Zero, a.GetWindowHandle());
            Assert.Throws<InvalidOperationException>(() => b.Attach(1));
            a.Show(ShowMode.Hide);
            Assert.Equal(1ul, a.Detach());
            Assert.Throws<InvalidOperationException>(() => a.Detach());
            b.Attach(1);
            Assert.True(b.Close());
            Assert.False(b.Close());
        }
    }
}
