#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using Basler.Pylon;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using Basler.Pylon.Properties;
using Basler.Pylon.Internals.Native;

using System.Runtime.Versioning;

#if DEBUG
using System.Diagnostics.CodeAnalysis;
#endif

namespace Basler.Pylon.Internals
{
    internal class ScopedBufferFixation : IDisposable
    {
        #region Construction and Destruction

        public ScopedBufferFixation(object buffer)
        {
            FromObject(buffer, null, null);
        }

        public ScopedBufferFixation(object buffer, String? exceptionSourceName, String? exceptionArgumentName)
        {
            FromObject(buffer, exceptionSourceName, exceptionArgumentName);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ScopedBufferFixation()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 1) return;    // already disposed

            if (_handle.IsAllocated) {
                _handle.Free();
            }
        }

        #endregion Construction and Destruction

        #region Properties

        public IntPtr PointerToBuffer
        {
            get { return _ptrBuffer; }
        }

        public Int64 BufferSize
        {
            get { return _bufferSize; }
        }

        public int Length
        {
            get { return (int)_bufferSize; }
        }
        public long LongLength
        {
            get { return _bufferSize; }
        }

        public bool IsValid
        {
            get { return (_ptrBuffer != IntPtr.Zero); }
        }

        #endregion Properties

        #region Implementation


        private bool FromObject(
            object buffer,
            String? exceptionSourceName,
            String? exceptionArgumentName)
        {
            Debug.Assert(_ptrBuffer == IntPtr.Zero, "This may be called from c'tors only");
            if (buffer == null) {
                return true;
            }

            if (buffer is IImage) {
                var image = buffer as IImage;
                if (image == null) {
                    throw new InvalidOperationException("The image cannot be null.");
                }

                if (!image.IsValid) {
                    if (exceptionSourceName != null) {
                        throw new ArgumentException(Resources.Exception_InvalidImagePassed, exceptionArgumentName)
                            .SetExceptionSource(exceptionSourceName);
                    }
                    else {
                        return false;
                    }
                }

                if (image.PixelDataPointer != IntPtr.Zero) {
                    _ptrBuffer = image.PixelDataPointer;
                    _bufferSize = (long)Global.ComputeBufferSize(
                        image.PixelTypeValue, (uint)image.Width, (uint)image.Height, image.PaddingX);
                    return true;
                }
                else {
                    if (image.PixelData.GetType() == typeof(IntPtr)) {
                        _bufferSize = (long)Global.ComputeBufferSize(
                            image.PixelTypeValue, (uint)image.Width, (uint)image.Height, image.PaddingX);
                        _ptrBuffer = (IntPtr)image.PixelData;
                        return true;
                    }
                }
                buffer = image.PixelData;
            }

            if (buffer.GetType().IsArray) {
                var type = buffer.GetType().GetElementType();
                if (type == null) {
                    throw new ArgumentNullException("type", Resources.Exception_TypeMustNotBeNull);
                }

                if (type.IsValueType) {
                    long length = ((Array)buffer).Length;
                    int elementSize = Marshal.SizeOf(type);
                    _bufferSize = length * elementSize;
                    _handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                    _ptrBuffer = _handle.AddrOfPinnedObject();
                    return true;
                }
                else {
                    if (exceptionSourceName != null) {
                        throw new ArgumentException(
                            "Unsupported element type in the array that is used as buffer.", exceptionArgumentName)
                        .SetExceptionSource(exceptionSourceName);
                    }
                    else {
                        return false;
                    }
                }
            }
            else {
                if (exceptionSourceName != null) {
                    throw new ArgumentException(Resources.Exception_InvalidBufferTypePassed, exceptionArgumentName)
                        .SetExceptionSource(exceptionSourceName);
                }
                else {
                    return false;
                }
            }
        }
        #endregion Implementation

        #region Data Members

        private IntPtr _ptrBuffer;
        private GCHandle _handle;
        private Int64 _bufferSize;
        private int _disposed = 0;

        #endregion Data Members
    }
}
