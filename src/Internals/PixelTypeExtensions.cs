using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    /// <summary>
    ///  Provides extension methods for the <see cref="PixelType"/> enumeration.
    /// </summary>
    public static class PixelTypeExtensions
    {
        /// <summary>
        /// Check if the pixel type indicates packed data.
        /// </summary>
        /// <returns>True if the data is packed.</returns>
        public static bool IsMonoPacked(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Mono1packed:
                case PixelType.Mono2packed:
                case PixelType.Mono4packed:
                case PixelType.Mono10packed:
                case PixelType.Mono12packed:
                case PixelType.Mono10p:
                case PixelType.Mono12p:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Check if the pixel type indicates packed data.
        /// </summary>
        /// <returns>True if the data is packed.</returns>
        public static bool IsBayerPacked(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.BayerGR12Packed:
                case PixelType.BayerRG12Packed:
                case PixelType.BayerGB12Packed:
                case PixelType.BayerBG12Packed:
                case PixelType.BayerGR12p:
                case PixelType.BayerRG12p:
                case PixelType.BayerGB12p:
                case PixelType.BayerBG12p:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Check if the pixel type indicates packed data.
        /// </summary>
        /// <returns>True if the data is packed.</returns>
        public static bool IsRGBPacked(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.RGB12V1packed:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Check if the pixel type indicates packed data.
        /// </summary>
        /// <returns>True if the data is packed.</returns>
        public static bool IsBGRPacked(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.BGR10V1packed:
                case PixelType.BGR10V2packed:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Check if the pixel type indicates packed data.
        /// </summary>
        /// <returns>True if the data is packed.</returns>
        public static bool IsPacked(this PixelType pixelType)
        {
            // Each packed family is checked by its own switch, so a new packed type must be added
            // to one of the four lists for IsPacked to report it.
            return IsMonoPacked(pixelType) || IsBayerPacked(pixelType) || IsRGBPacked(pixelType) || IsBGRPacked(pixelType);
        }

        /// <summary>
        /// Check if the pixel type indicates data which is packed using the least significant bit (LSB) format.
        /// </summary>
        /// <returns>True if the data is LSB packed.</returns>
        public static bool IsPackedInLsbFormat(this PixelType pixelType)
        {
            // The "p" variants and Mono1/2/4packed use LSB packing; the older Mono10packed,
            // Mono12packed and BayerXX12Packed types are packed but are not listed here, so they
            // count as packed without LSB format.
            switch (pixelType)
            {
                case PixelType.Mono1packed:
                case PixelType.Mono2packed:
                case PixelType.Mono4packed:
                case PixelType.Mono10p:
                case PixelType.Mono12p:
                case PixelType.BayerGR12p:
                case PixelType.BayerRG12p:
                case PixelType.BayerGB12p:
                case PixelType.BayerBG12p:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Obtains the plane count of a pixel type.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>The plane count.</returns>
        public static uint PlaneCount(this PixelType pixelType)
        {
            // Only the listed RGB and YUV planar types have three planes; every other type,
            // Undefined included, counts as one plane, which also drives IsPlanar.
            switch (pixelType)
            {
                case PixelType.RGB8planar:
                case PixelType.RGB10planar:
                case PixelType.RGB12planar:
                case PixelType.RGB16planar:
                case PixelType.YUV420planar:
                case PixelType.YUV422planar:
                case PixelType.YUV444planar:
                    return 3;

                default:
                    return 1;
            }
        }

        /// <summary>
        /// Obtains the pixel type of one plane of a planar pixel type.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>The plane pixel type. For YUV format, the respective Mono type is returned.</returns>
        public static PixelType PlanePixelType(this PixelType pixelType)
        {
            // Every listed YUV planar type maps to Mono8 whatever its chroma subsampling, so plane
            // size for YUV420 or YUV422 must be derived elsewhere, not from this type alone.
            switch (pixelType)
            {
                case PixelType.RGB8planar:
                    return PixelType.Mono8;
                case PixelType.RGB10planar:
                    return PixelType.Mono10;
                case PixelType.RGB12planar:
                    return PixelType.Mono12;
                case PixelType.RGB16planar:
                    return PixelType.Mono16;
                case PixelType.YUV420planar:
                case PixelType.YUV422planar:
                case PixelType.YUV444planar:
                    return PixelType.Mono8;

                default:
                    // Non-planar types return themselves, so callers can apply this to any type
                    // without checking IsPlanar first.
                    return pixelType;
            }
        }

        /// <summary>
        /// Check if the pixel type indicates planar data.
        /// </summary>
        /// <returns>True if the data is planar.</returns>
        public static bool IsPlanar(this PixelType pixelType)
        {
            return PlaneCount(pixelType) > 1;
        }

        /// <summary>
        /// Obtains the color filter of a Bayer pixel type.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>The color filter, or Undefined if the pixel type is not a Bayer type.</returns>
        public static PixelColorFilter PixelColorFilter(this PixelType pixelType)
        {
            // Each Bayer bit depth and packing variant must appear under its filter; a Bayer type
            // left out here is reported as not Bayer by IsBayer and loses its 2x2 pixel
            // increments.
            switch (pixelType)
            {
                case PixelType.BayerGR8:
                case PixelType.BayerGR10:
                case PixelType.BayerGR12:
                case PixelType.BayerGR12Packed:
                case PixelType.BayerGR16:
                case PixelType.BayerGR12p:
                    return Pylon.PixelColorFilter.BayerGR;

                case PixelType.BayerRG8:
                case PixelType.BayerRG10:
                case PixelType.BayerRG12:
                case PixelType.BayerRG12Packed:
                case PixelType.BayerRG16:
                case PixelType.BayerRG12p:
                    return Pylon.PixelColorFilter.BayerRG;

                case PixelType.BayerGB8:
                case PixelType.BayerGB10:
                case PixelType.BayerGB12:
                case PixelType.BayerGB12Packed:
                case PixelType.BayerGB16:
                case PixelType.BayerGB12p:
                    return Pylon.PixelColorFilter.BayerGB;

                case PixelType.BayerBG8:
                case PixelType.BayerBG10:
                case PixelType.BayerBG12:
                case PixelType.BayerBG12Packed:
                case PixelType.BayerBG16:
                case PixelType.BayerBG12p:
                    return Pylon.PixelColorFilter.BayerBG;

                default:
                    return Pylon.PixelColorFilter.Undefined;
            }
        }

        /// <summary>
        /// Determines the bit count per pixel.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>The bit count per pixel.</returns>
        public static uint BitPerPixel(this PixelType pixelType)
        {
            return Global.BitPerPixel(pixelType);
        }

        /// <summary>
        /// Determines the sample count per pixel.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>The samples per pixel.</returns>
        public static uint SamplesPerPixel(this PixelType pixelType)
        {
            return Global.SamplesPerPixel(pixelType);
        }

        /// <summary>
        /// Checks if an image is YUV.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>True if YUV, false otherwise.</returns>
        public static bool IsYUV(this PixelType pixelType)
        {
            // YUV packed types are also classed as colour by IsColorImage only if they carry the
            // 0x02000000 bit; this list does not depend on that bit.
            switch (pixelType)
            {
                case PixelType.YUV411packed:
                case PixelType.YUV422packed:
                case PixelType.YUV422_YUYV_Packed:
                case PixelType.YUV444packed:
                case PixelType.YUV420planar:
                case PixelType.YUV422planar:
                case PixelType.YUV444planar:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks if an image is RGBA.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>True if RGBA, false otherwise.</returns>
        public static bool IsRGBA(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.RGBA8packed:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks if an image is RGB.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>True if RGB, false otherwise.</returns>
        public static bool IsRGB(this PixelType pixelType)
        {
            // RGBA8packed counts as RGB through the fallthrough to IsRGBA, so callers testing
            // IsRGB must handle a fourth alpha channel.
            switch (pixelType)
            {
                case PixelType.RGB8packed:
                case PixelType.RGB12V1packed:
                case PixelType.RGB10packed:
                case PixelType.RGB12packed:
                case PixelType.RGB16packed:
                case PixelType.RGB8planar:
                case PixelType.RGB10planar:
                case PixelType.RGB12planar:
                case PixelType.RGB16planar:
                    return true;
                default:
                    return IsRGBA(pixelType);
            }
        }

        /// <summary>
        /// Checks if an image is BGRA.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>True if BGRA, false otherwise.</returns>
        public static bool IsBGRA(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.BGRA8packed:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks if an image is BGR.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>True if BGR, false otherwise.</returns>
        public static bool IsBGR(this PixelType pixelType)
        {
            // BGRA8packed counts as BGR through the fallthrough to IsBGRA, in the same way that
            // RGBA counts as RGB.
            switch (pixelType)
            {
                case PixelType.BGR8packed:
                case PixelType.BGR10V1packed:
                case PixelType.BGR10V2packed:
                case PixelType.BGR10packed:
                case PixelType.BGR12packed:
                    return true;
                default:
                    return IsBGRA(pixelType);
            }
        }

        /// <summary>
        /// Checks if an image is Bayer.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>True if Bayer, false otherwise.</returns>
        public static bool IsBayer(this PixelType pixelType)
        {
            return PixelColorFilter(pixelType) != Pylon.PixelColorFilter.Undefined;
        }

        /// <summary>
        /// Checks if an image is monochrome.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>True if monochrome, false otherwise.</returns>
        public static bool IsMono(this PixelType pixelType)
        {
            // The PixelKind.Mono bit of the pixel type value marks a mono layout; Undefined is
            // excluded first. Bayer types carry this bit as well, so IsMono is true for them.
            return (pixelType != PixelType.Undefined) && ((long)PixelKind.Mono == ((long)pixelType & (long)PixelKind.Mono));
        }

        /// <summary>
        /// Checks if an image is monochrome.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>True if monochrome, false otherwise.</returns>
        public static bool IsMonoImage(this PixelType pixelType)
        {
            // Bayer data is stored as one sample per pixel but represents colour, so it is removed
            // here to leave true greyscale types.
            return pixelType.IsMono() && !pixelType.IsBayer();
        }

        /// <summary>
        /// Checks if an image is color.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>True if color image, false otherwise.</returns>
        public static bool IsColorImage(this PixelType pixelType)
        {
            // Bayer types count as colour even though they carry the mono bit; other types count
            // as colour only through the PixelKind.Color bit.
            return (pixelType != PixelType.Undefined) && (pixelType.IsBayer() || (((long)pixelType & (long)PixelKind.Color) != 0));
        }

        /// <summary>
        /// Checks if an image has alpha.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>True if alpha, false otherwise.</returns>
        public static bool HasAlpha(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.RGBA8packed:
                case PixelType.BGRA8packed:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks if an image is floating point.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>True if floating point, false otherwise.</returns>
        public static bool IsFloatingPoint(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Double:
                case PixelType.Data32f:
                case PixelType.Coord3D_ABC32f:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Provides the pixel increment in x direction. This reflects the minimum number of adjacent pixels that always
        /// provide the same color (for Bayer formats), or full channels (for YUV 422 format).
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>The pixel increment in x direction.</returns>
        public static uint PixelIncrementX(this PixelType pixelType)
        {
            // A Bayer 2x2 tile repeats colours every two pixels, so a step of 2 keeps the filter
            // phase on every Bayer variant.
            if (pixelType.IsBayer())
            {
                return 2;
            }

            switch (pixelType)
            {
                // YUV411 shares one chroma pair across four pixels, so stepping by fewer than 4
                // would split a chroma group; YUV422 shares a pair across two.
                case PixelType.YUV411packed:
                    return 4;

                case PixelType.YUV422packed:
                case PixelType.YUV422_YUYV_Packed:
                    return 2;

                default:
                    return 1;
            }
        }

        /// <summary>
        /// Provides the pixel increment in y direction. This reflects the minimum number of adjacent pixels that always
        /// provide the same color (for Bayer formats).
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>The pixel increment in y direction.</returns>
        public static uint PixelIncrementY(this PixelType pixelType)
        {
            // Only Bayer types repeat vertically; YUV types here subsample only horizontally, so
            // they step by 1 in y.
            if (pixelType.IsBayer())
            {
                return 2;
            }

            return 1;
        }

        /// <summary>
        /// Determines the bit depth of a pixel type.
        /// </summary>
        /// <param name="pixelType">A <see cref="PixelType"/> value.</param>
        /// <returns>The bit depth.</returns>
        public static uint BitDepth(this PixelType pixelType)
        {
            return Global.BitDepth(pixelType);
        }
    }
}
