/*
 * These tests cover grab results reached as data containers and compressed payloads, using images
 * from GrabTests.OpenCamera at W x H. They check that a container outlives the result it came
 * from. They check that a saved container loads back with the same bytes. They check that a
 * compressed grab decompresses to the same pattern as an uncompressed one, shifted by the
 * difference in image numbers.
 */
using Basler.Pylon.Internals.Native;
using Xunit;

namespace Basler.Pylon.Tests
{
    public class DataTests
    {
        private const int W = GrabTests.W, H = GrabTests.H;

        [Fact]
        public void GrabResultsContainerHoldsItsImageBeyondTheResult()
        {
            using var camera = GrabTests.OpenCamera();
            var result = camera.GrabOne(1000);
            long n = result.GetImageNumber();
            using var container = result.GetDataContainer();
            // The result is disposed before the container is read, so the assertions below show
            // that the container keeps its own hold on the image data.
            result.Dispose();
            Assert.Equal(1, container.DataComponentCount);
            using var image = container[0];
            Assert.Equal((ComponentType.Intensity, PixelType.Mono8, (long)W, (long)H), (image.ComponentType, image.PixelType, image.Width, image.Height));
            var pixels = image.AsSpan();
            Assert.Equal(W * H, pixels.Length);
            // Pixel i lies at column i % W and row i / W and holds column + row + image number,
            // cut to a byte. With W = 64 and n = 1, index 65 (column 1, row 1) holds 3.
            for (int i = 0; i < pixels.Length; i++)
                Assert.Equal((byte)(i % W + i / W + n), pixels[i]);
        }

        [Fact]
        public void SavedContainerLoadsBackFromItsFile()
        {
            string file = Path.GetTempFileName();
            byte[] saved;
            using (var camera = GrabTests.OpenCamera("RGB8packed"))
            using (var result = camera.GrabOne(1000))
            using (var container = result.GetDataContainer())
            using (var image = container[0])
            {
                container.Save(file);
                // ToArray copies the bytes so that they outlive the image, which is disposed at
                // the end of this block.
                saved = image.AsReadOnlySpan().ToArray();
            }
            using (var loaded = DataContainerFactory.CreateFromFile(file))
            using (var image = loaded[0])
            {
                Assert.Equal((PixelType.RGB8packed, (long)W, (long)H), (image.PixelType, image.Width, image.Height));
                Assert.Equal(saved, image.AsReadOnlySpan().ToArray());
            }
            File.Delete(file);
        }

        [Fact]
        public void CompressedImageDecompressesToTheUncompressedOne()
        {
            using var camera = GrabTests.OpenCamera();
            using var plain = camera.GrabOne(1000);
            // The simulated camera keeps its settings: compression is switched off again at once.
            var mode = camera.Parameters[new EnumName("ImageCompressionMode")];
            mode.SetValue("On");
            IGrabResult grabbed;
            // The finally block restores Off even when GrabOne throws, so compression never stays
            // on after this test.
            try { grabbed = camera.GrabOne(1000); } finally { mode.SetValue("Off"); }
            using var compressed = grabbed;
            Assert.False(ImageDecompressor.GetCompressionInfo(out _, plain));
            Assert.True(ImageDecompressor.GetCompressionInfo(out var info, compressed));
            Assert.Equal((PixelType.Mono8, (uint)W, (uint)H), (info.PixelType, info.Width, info.Height));
            var output = new byte[ImageDecompressor.GetImageSizeForDecompression(camera)];
            // The compressed payload is smaller than the buffer that GetImageSizeForDecompression
            // asks for, which shows the frame really was compressed.
            Assert.True(compressed.GetPayloadSize() < output.Length);
            using var decompressor = new ImageDecompressor(ImageDecompressor.GetCompressionDescriptor(camera));
            // A buffer one byte short of the required size is refused with ArgumentException
            // before any decompression happens.
            Assert.Throws<ArgumentException>(() => decompressor.DecompressImage(new byte[output.Length - 1], compressed));
            Assert.Equal(CompressionStatus.Ok, decompressor.DecompressImage(output, compressed).CompressionStatus);
            // Pixels grow by one per frame number.
            long shift = compressed.GetImageNumber() - plain.GetImageNumber();
            // If plain is image 1 and compressed is image 2, shift is 1, so each plain byte plus 1
            // (wrapping at 256) must equal the decompressed byte at the same index.
            Assert.Equal(((byte[])plain.PixelData).Select(b => (byte)(b + shift)), output);
        }
    }
}
