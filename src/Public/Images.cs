namespace Basler.Pylon
{
    /// <summary>
    /// An image: its pixel data and how to read it.
    /// </summary>
    public interface IImage
    {
        bool IsValid { get; }
        PixelType PixelTypeValue { get; }
        int Width { get; }
        int Height { get; }
        int PaddingX { get; }
        ImageOrientation Orientation { get; }
        IntPtr PixelDataPointer { get; }
        object PixelData { get; }
    }

    /// <summary>
    /// One part of a data container, for example an image.
    /// </summary>
    public interface IDataComponent : IDisposable
    {
        bool IsValid { get; }
        ComponentType ComponentType { get; }
        PixelType PixelType { get; }
        long Width { get; }
        long Height { get; }
        long OffsetX { get; }
        long OffsetY { get; }
        long PaddingX { get; }
        long DataSize { get; }
        IntPtr PixelDataPointer { get; }
        ulong Timestamp { get; }
        ulong SourceId { get; }
    }

    /// <summary>
    /// The components a grab delivered, or that were loaded from a file.
    /// </summary>
    public interface IDataContainer : IDisposable
    {
        int DataComponentCount { get; }
        IDataComponent this[int index] { get; }
        void Save(string fileName);
    }

    /// <summary>
    /// The result of one grab: the image and what the camera reported with it.
    /// </summary>
    public interface IGrabResult : IImage, IDisposable
    {
        bool GrabSucceeded { get; }
        uint GetErrorCode();
        string GetErrorDescription();
        PayloadType GetPayloadType();
        int GetOffsetX();
        int GetOffsetY();
        long GetPayloadSize();
        ulong GetBlockID();
        ulong GetTimeStamp();
        long GetID();
        long GetImageNumber();
        long GetNumberOfSkippedImages();
        object GetBufferContext();
        IDataContainer GetDataContainer();
    }

    /// <summary>
    /// Supplies the buffers a camera grabs into.
    /// </summary>
    public interface IBufferFactory
    {
        void AllocateBuffer(long bufferSize, out object pinnedObject, out IntPtr pinnedPtr, out object userData);
        void FreeBuffer(object pinnedObject, IntPtr pinnedPtr, object userData);
    }
}
