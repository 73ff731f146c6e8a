using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    /// <summary>
    /// A grab result over the native one; Dispose releases it and, through it, its buffer.
    /// </summary>
    internal class GrabResultImpl : IGrabResult
    {
        private readonly GrabResult _grabResult;
        private byte[] _pixelData;

        internal GrabResultImpl(GrabResult grabResult)
        {
            _grabResult = grabResult;
        }

        public bool IsValid => _grabResult.IsValid();

        public PixelType PixelTypeValue => _grabResult.GetPixelType();

        public int Width => (int)_grabResult.GetWidth();

        public int Height => (int)_grabResult.GetHeight();

        public int PaddingX => (int)_grabResult.GetPaddingX();

        public ImageOrientation Orientation => ImageOrientation.TopDown;

        public IntPtr PixelDataPointer => _grabResult.GetBuffer();

        /// <summary>
        /// A managed copy of the payload, made on first use.
        /// </summary>
        public object PixelData
        {
            get
            {
                if (_pixelData == null)
                {
                    var data = new byte[GetPayloadSize()];
                    Marshal.Copy(PixelDataPointer, data, 0, data.Length);
                    _pixelData = data;
                }
                return _pixelData;
            }
        }

        public bool GrabSucceeded => _grabResult.GrabSucceeded();

        public uint GetErrorCode() => _grabResult.GetErrorCode();

        public string GetErrorDescription() => _grabResult.GetErrorDescription();

        public PayloadType GetPayloadType() => _grabResult.GetPayloadType();

        public int GetOffsetX() => (int)_grabResult.GetOffsetX();

        public int GetOffsetY() => (int)_grabResult.GetOffsetY();

        public long GetPayloadSize() => _grabResult.GetPayloadSize();

        public ulong GetBlockID() => _grabResult.GetBlockID();

        public ulong GetTimeStamp() => _grabResult.GetTimeStamp();

        public long GetID() => _grabResult.GetID();

        public long GetImageNumber() => _grabResult.GetImageNumber();

        public long GetNumberOfSkippedImages() => _grabResult.GetNumberOfSkippedImages();

        /// <summary>
        /// The user data the buffer factory gave with the buffer; null for the runtime's own buffers.
        /// </summary>
        public object GetBufferContext() => (_grabResult.GetBufferContext() as NativeBufferContext)?.BufferUserData;

        /// <summary>
        /// The result's components; the container keeps the result's data alive until it is disposed.
        /// </summary>
        public IDataContainer GetDataContainer() => new DataContainer(_grabResult.GetDataContainer(), _grabResult);

        public void Dispose()
        {
            _grabResult.Dispose();
        }
    }
}
