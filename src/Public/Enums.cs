using System.Runtime.InteropServices;

namespace Basler.Pylon
{
    /// <summary>
    /// Row order of an image in its buffer.
    /// </summary>
    public enum ImageOrientation
    {
        TopDown = 0,
        BottomUp = 1
    }

    /// <summary>
    /// What a wait that runs out of time does.
    /// </summary>
    public enum TimeoutHandling
    {
        Return = 0,
        ThrowException = 1
    }

    /// <summary>
    /// Order in which grabbed images are handed out.
    /// </summary>
    public enum GrabStrategy
    {
        OneByOne = 0,
        LatestImageOnly = 1,
        LatestImages = 2,
        UpcomingImage = 3
    }

    /// <summary>
    /// Who runs the loop that retrieves grab results.
    /// </summary>
    public enum GrabLoop
    {
        ProvidedByInstantCamera = 0,
        ProvidedByUser = 1
    }

    /// <summary>
    /// File formats for saving and loading images.
    /// </summary>
    public enum ImageFileFormat
    {
        Bmp = 0,
        Png = 3
    }

    /// <summary>
    /// How an image window is shown.
    /// </summary>
    public enum ShowMode
    {
        Hide = 0,
        Show = 5
    }

    /// <summary>
    /// Kind of data a grab result carries.
    /// </summary>
    public enum PayloadType
    {
        Undefined = -1,
        Image = 0,
        DeviceSpecific = 0x8000
    }

    /// <summary>
    /// Kind of data a component of a data container holds.
    /// </summary>
    public enum ComponentType
    {
        Undefined = 0,
        Intensity = 1
    }

    /// <summary>
    /// Compression of the images a camera sends.
    /// </summary>
    public enum CompressionMode
    {
        Off = 0,
        On = 1
    }

    /// <summary>
    /// Byte order of a compressed payload; Auto reads it from the payload.
    /// </summary>
    public enum Endianness
    {
        Auto = 0
    }

    /// <summary>
    /// What a compressed grab buffer holds, as read by the decompressor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CompressionInfo
    {
        public bool HasCompressedImage;
        public CompressionStatus CompressionStatus;
        public bool Lossy;
        public PixelType PixelType;
        public uint Width;
        public uint Height;
        public uint OffsetX;
        public uint OffsetY;
        public ulong PaddingX;
        public uint PaddingY;
        public ulong DecompressedImageSize;
        public ulong DecompressedPayloadSize;
    }

    /// <summary>
    /// Whether a compressed image could be decompressed.
    /// </summary>
    public enum CompressionStatus
    {
        Ok = 0,
        BufferOverflow = 1,
        Error = 2
    }
}

namespace Basler.Pylon.Internals.Enums
{
    /// <summary>
    /// Why a device can or cannot be opened.
    /// </summary>
    internal enum DeviceAccessibilityInfo
    {
        Unknown = 0,
        Ok = 1,
        Opened = 2,
        OpenedExclusively = 3,
        NotReachable = 4
    }
}
