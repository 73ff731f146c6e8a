/*
 * Defines the pixel format codes passed to the native runtime, and the Bayer filter layout a
 * format can have. Each PixelType value ORs a kind flag, a bit-count field and an id, so a value's
 * kind and bit count can be read back by masking it with the PixelKind and PixelBits flags.
 * PixelColorFilter is a separate enum with implicit values.
 */
namespace Basler.Pylon
{
    /// <summary>
    /// Pixel formats. Each value is built from a <see cref="PixelKind"/> bit, a <see cref="PixelBits"/>
    /// bit count and a distinct id in bits 0 to 15; the native runtime decodes the same layout.
    /// Bayer types carry the mono bit.
    /// </summary>
    public enum PixelType : long
    {
        /// <summary>
        /// Undefined is -1, which has every bit set, so masking it with any PixelKind or PixelBits
        /// flag reports that flag as present; check for Undefined before decoding a value.
        /// </summary>
        Undefined = -1,
        Mono1packed = (long)PixelKind.Mono | (long)PixelBits._1 | 0x0037,
        Mono2packed = (long)PixelKind.Mono | (long)PixelBits._2 | 0x0038,
        Mono4packed = (long)PixelKind.Mono | (long)PixelBits._4 | 0x0039,
        Mono8 = (long)PixelKind.Mono | (long)PixelBits._8 | 0x0001,
        /// <summary>
        /// Mono10 and Mono12 carry PixelBits._16, while Mono10p carries _10 and Mono10packed _12,
        /// so the bit field can differ from the depth in the name; reading the bit count of Mono10
        /// gives 16, for example.
        /// </summary>
        Mono10 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x0003,
        Mono10packed = (long)PixelKind.Mono | (long)PixelBits._12 | 0x0004,
        Mono12 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x0005,
        Mono12packed = (long)PixelKind.Mono | (long)PixelBits._12 | 0x0006,
        Mono16 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x0007,
        Mono10p = (long)PixelKind.Mono | (long)PixelBits._10 | 0x0046,
        Mono12p = (long)PixelKind.Mono | (long)PixelBits._12 | 0x0047,

        /// <summary>
        /// The Bayer ids interleave with the mono ones (Mono16 is 0x0007, BayerGR8 0x0008), so no
        /// id range marks a Bayer type; telling Bayer from mono takes the id or an explicit list.
        /// </summary>
        BayerGR8 = (long)PixelKind.Mono | (long)PixelBits._8 | 0x0008,
        BayerRG8 = (long)PixelKind.Mono | (long)PixelBits._8 | 0x0009,
        BayerGB8 = (long)PixelKind.Mono | (long)PixelBits._8 | 0x000A,
        BayerBG8 = (long)PixelKind.Mono | (long)PixelBits._8 | 0x000B,
        BayerGR10 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x000C,
        BayerRG10 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x000D,
        BayerGB10 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x000E,
        BayerBG10 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x000F,
        BayerGR12 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x0010,
        BayerRG12 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x0011,
        BayerGB12 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x0012,
        BayerBG12 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x0013,
        BayerGR12Packed = (long)PixelKind.Mono | (long)PixelBits._12 | 0x002A,
        BayerRG12Packed = (long)PixelKind.Mono | (long)PixelBits._12 | 0x002B,
        BayerGB12Packed = (long)PixelKind.Mono | (long)PixelBits._12 | 0x002C,
        BayerBG12Packed = (long)PixelKind.Mono | (long)PixelBits._12 | 0x002D,
        BayerGR16 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x002E,
        BayerRG16 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x002F,
        BayerGB16 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x0030,
        BayerBG16 = (long)PixelKind.Mono | (long)PixelBits._16 | 0x0031,
        /// <summary>
        /// The ids of the 12p Bayer types run opposite to their listing order, from 0x0057 for GR
        /// down to 0x0053 for BG, so sorting by value does not follow this order.
        /// </summary>
        BayerGR12p = (long)PixelKind.Mono | (long)PixelBits._12 | 0x0057,
        BayerRG12p = (long)PixelKind.Mono | (long)PixelBits._12 | 0x0059,
        BayerGB12p = (long)PixelKind.Mono | (long)PixelBits._12 | 0x0055,
        BayerBG12p = (long)PixelKind.Mono | (long)PixelBits._12 | 0x0053,

        RGB8packed = (long)PixelKind.Color | (long)PixelBits._24 | 0x0014,
        BGR8packed = (long)PixelKind.Color | (long)PixelBits._24 | 0x0015,
        RGBA8packed = (long)PixelKind.Color | (long)PixelBits._32 | 0x0016,
        BGRA8packed = (long)PixelKind.Color | (long)PixelBits._32 | 0x0017,
        RGB10packed = (long)PixelKind.Color | (long)PixelBits._48 | 0x0018,
        BGR10packed = (long)PixelKind.Color | (long)PixelBits._48 | 0x0019,
        RGB12packed = (long)PixelKind.Color | (long)PixelBits._48 | 0x001A,
        BGR12packed = (long)PixelKind.Color | (long)PixelBits._48 | 0x001B,
        RGB16packed = (long)PixelKind.Color | (long)PixelBits._48 | 0x0033,
        BGR10V1packed = (long)PixelKind.Color | (long)PixelBits._32 | 0x001C,
        BGR10V2packed = (long)PixelKind.Color | (long)PixelBits._32 | 0x001D,
        RGB12V1packed = (long)PixelKind.Color | (long)PixelBits._36 | 0x0034,
        RGB8planar = (long)PixelKind.Color | (long)PixelBits._24 | 0x0021,
        RGB10planar = (long)PixelKind.Color | (long)PixelBits._48 | 0x0022,
        RGB12planar = (long)PixelKind.Color | (long)PixelBits._48 | 0x0023,
        RGB16planar = (long)PixelKind.Color | (long)PixelBits._48 | 0x0024,

        YUV411packed = (long)PixelKind.Color | (long)PixelBits._12 | 0x001E,
        YUV422packed = (long)PixelKind.Color | (long)PixelBits._16 | 0x001F,
        YUV444packed = (long)PixelKind.Color | (long)PixelBits._24 | 0x0020,
        YUV422_YUYV_Packed = (long)PixelKind.Color | (long)PixelBits._16 | 0x0032,
        /// <summary>
        /// The ids 0x0001 to 0x0004 recur here after Mono8 to Mono10packed; these values differ
        /// from those only through PixelKind.Custom and the other fields, so the id bits alone do
        /// not identify a type.
        /// </summary>
        YUV420planar = (long)PixelKind.Custom | (long)PixelKind.Color | (long)PixelBits._12 | 0x0001,
        YUV422planar = (long)PixelKind.Custom | (long)PixelKind.Color | (long)PixelBits._16 | 0x0002,
        YUV444planar = (long)PixelKind.Custom | (long)PixelKind.Color | (long)PixelBits._24 | 0x0003,

        Double = (long)PixelKind.Custom | (long)PixelKind.Mono | (long)PixelBits._64 | 0x0004,
        Data32f = (long)PixelKind.Mono | (long)PixelBits._32 | 0x011C,
        Coord3D_ABC32f = (long)PixelKind.Color | (long)PixelBits._96 | 0x00C0,
    }

    /// <summary>
    /// The Bayer color filter of a pixel type.
    /// </summary>
    public enum PixelColorFilter
    {
        /// <summary>
        /// Members take implicit values 0 to 4 in declaration order, BayerRG being 0 and Undefined
        /// 4, so inserting or reordering a member changes the numbers that stored or cast values
        /// depend on.
        /// </summary>
        BayerRG,
        BayerGB,
        BayerGR,
        BayerBG,
        Undefined
    }
}
