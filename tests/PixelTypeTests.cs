/*
 * Checks that pixel type queries report bit sizes, sample counts, mono, Bayer and color classes,
 * planes, packing and alpha flags and grid increments, and that the size query refuses Undefined.
 */
using Basler.Pylon.Internals;
using Xunit;

namespace Basler.Pylon.Tests
{
    public class PixelTypeTests
    {
        /// <summary>
        /// Bits per pixel is not always samples times depth: RGB10planar has 3 samples of 10 bits
        /// yet 48 bits, 16 per sample, while BGRA8packed is exactly 4 × 8 = 32.
        /// </summary>
        [Theory]
        [InlineData(PixelType.Mono12packed, 12u, 1u, 12u)]
        [InlineData(PixelType.BGRA8packed, 32u, 4u, 8u)]
        [InlineData(PixelType.RGB10planar, 48u, 3u, 10u)]
        [InlineData(PixelType.YUV422packed, 16u, 2u, 8u)]
        public void NativeQueriesDecodeThePixelType(PixelType type, uint bits, uint samples, uint depth)
        {
            Assert.Equal((bits, samples, depth), (type.BitPerPixel(), type.SamplesPerPixel(), type.BitDepth()));
        }

        [Fact]
        public void KindBitsSeparateMonoBayerAndColor()
        {
            Assert.True(PixelType.Mono8.IsMonoImage());
            // A Bayer type counts as mono by IsMono, yet as a color image rather than a mono
            // image.
            Assert.True(PixelType.BayerGB8.IsMono());
            Assert.False(PixelType.BayerGB8.IsMonoImage());
            Assert.True(PixelType.BayerGB8.IsColorImage());
            Assert.Equal(PixelColorFilter.BayerGB, PixelType.BayerGB8.PixelColorFilter());
            Assert.True(PixelType.YUV422packed.IsColorImage());
            Assert.False(PixelType.RGB8packed.IsMono());
        }

        [Fact]
        public void PlanesFlagsAndIncrementsFollowTheType()
        {
            Assert.True(PixelType.RGB8planar.IsPlanar());
            Assert.Equal(3u, PixelType.RGB8planar.PlaneCount());
            Assert.Equal(PixelType.Mono8, PixelType.RGB8planar.PlanePixelType());
            Assert.True(PixelType.BGR10V2packed.IsBGRPacked());
            Assert.True(PixelType.BGRA8packed.HasAlpha());
            Assert.True(PixelType.Data32f.IsFloatingPoint());
            // YUV411packed steps 4 pixels in x, Bayer types step 2 rows in y, and plain mono types
            // step 1.
            Assert.Equal(4u, PixelType.YUV411packed.PixelIncrementX());
            Assert.Equal(2u, PixelType.BayerBG8.PixelIncrementY());
            Assert.Equal(1u, PixelType.Mono8.PixelIncrementY());
        }

        [Fact]
        public void UndefinedIsNeitherMonoNorColorAndTheNativeQueriesRefuseIt()
        {
            Assert.False(PixelType.Undefined.IsMono());
            Assert.False(PixelType.Undefined.IsColorImage());
            Assert.Throws<ArgumentException>(() => PixelType.Undefined.BitPerPixel());
        }
    }
}
