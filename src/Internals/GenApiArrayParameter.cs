/*
 * Exposes a node-map register as an array parameter. It moves raw bytes between the register and
 * either a caller's unmanaged pointer or a pinned managed array of value-type elements. Attach
 * must run first to obtain the register; until it succeeds, reads and writes pass their checks but
 * transfer nothing. Each public operation takes the lock on the shared parent state tracker, then
 * checks its arguments, then disposal, then readability or writability, and only then touches the
 * register.
 */
using System;
using System.Runtime.InteropServices;
using Basler.Pylon.Internals.Native;

namespace Basler.Pylon.Internals
{
    internal class GenApiArrayParameter : GenApiParameter, IArrayParameter
    {
        #region Constructors

        /// <summary>
        /// _register stays null until Attach supplies one, so until then GetLength returns 0 and
        /// transfers do nothing.
        /// </summary>
        public GenApiArrayParameter(string name, string wrapperName, ObjectStateTracker parentState) : base(name, wrapperName, parentState)
        {
            _register = null;
        }

        #endregion

        #region Disposing

        /// <summary>
        /// The _disposed guard makes repeated calls no-ops, and base cleanup runs once per
        /// instance. The register is released only on the explicit disposing path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Release the wrapped objects
                    _register?.Dispose();
                    _register = null;
                }

                base.Dispose(disposing);
                _disposed = true;
            }
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Returns true only when the node map yields an IRegister. _register is overwritten either
        /// way, so a failed re-attach leaves it null.
        /// </summary>
        public override bool Attach(INodeMap nodeMap)
        {
            _register = AttachImpl<IRegister>(nodeMap);
            return _register != null;
        }

        #endregion

        #region IArrayParameter Implementation

        public virtual void ReadRaw(IntPtr buffer, long bufferSize)
        {
            // Locking on the parent tracker serializes this transfer with every other parameter
            // sharing that tracker.
            lock (_parentState)
            {
                // The pointer check comes before the disposal check, so a zero pointer raises
                // ArgumentException even on a disposed parameter.
                if (buffer == IntPtr.Zero)
                {
                    throw (new ArgumentException("Invalid buffer passed", nameof(buffer))).SetExceptionSource(_parentState.Name);
                }

                RaiseExceptionIfDisposed();
                RaiseExceptionIfNotReadable();

                // bufferSize is passed through unchanged, so the pointer must cover that many
                // bytes.
                _register?.Get(buffer, bufferSize, false, false);
            }
        }

        public virtual void Read<T>(ref T[] buffer)
        {
            lock (_parentState)
            {
                // Perform some parameter checking.
                if (buffer == null)
                {
                    throw (new ArgumentException("Invalid buffer passed", nameof(buffer))).SetExceptionSource(_parentState.Name);
                }

                if (!buffer.GetType().IsArray || !(buffer.Rank == 1))
                {
                    throw (new ArgumentException("Invalid buffer passed", nameof(buffer))).SetExceptionSource(_parentState.Name);
                }

                // Unlike Write, which reads the array's runtime element type, Read takes the size
                // from the compile-time T.
                Type elementType = typeof(T);

                // Reference-type elements have no fixed unmanaged size to copy into, so they are
                // rejected before any native call.
                if (!elementType.IsValueType)
                {
                    throw (new ArgumentException("Invalid buffer passed", nameof(buffer))).SetExceptionSource(_parentState.Name);
                }

                RaiseExceptionIfDisposed();
                RaiseExceptionIfNotReadable();

                // Determine the number of bytes that is needed to store the buffer.
                var typeSize = Marshal.SizeOf(elementType);
                var numElements = buffer.GetLength(0);
                // The byte count is the element count times the unmanaged element size; for
                // example, an int[10] gives 10 * 4 = 40 bytes.
                var actualBufferSize = (numElements * typeSize);

                // Reading values into a managed BUFFER.
                // Pin down the array.
                using (ScopedBufferFixation fix = new ScopedBufferFixation(buffer!))
                {
                    // A zero pointer means the array could not be fixed in memory, and no transfer
                    // is attempted then.
                    if (fix.PointerToBuffer == IntPtr.Zero)
                    {
                        throw (new InvalidOperationException("Could not pin buffer.")).SetExceptionSource(_parentState.Name);
                    }
                    // Reading values from the register and writing them to the MANAGED buffer
                    _register?.Get(fix.PointerToBuffer, actualBufferSize, false, false);
                }
            }
        }

        public virtual void WriteRaw(IntPtr buffer, long bufferSize)
        {
            lock (_parentState)
            {
                if (buffer == IntPtr.Zero)
                {
                    throw (new ArgumentException("Invalid buffer passed", nameof(buffer))).SetExceptionSource(_parentState.Name);
                }

                RaiseExceptionIfDisposed();
                RaiseExceptionIfNotWritable();

                _register?.Set(buffer, bufferSize, true);
            }
        }

        public virtual void Write<T>(ref T[] buffer)
        {
            lock (_parentState)
            {
                if (buffer == null)
                {
                    throw (new ArgumentException("Invalid buffer passed", nameof(buffer))).SetExceptionSource(_parentState.Name);
                }

                if (!buffer.GetType().IsArray || !(buffer.Rank == 1))
                {
                    throw (new ArgumentException("Invalid buffer passed", nameof(buffer))).SetExceptionSource(_parentState.Name);
                }

                // The element type is read from the array object itself, and it decides the byte
                // size computed below.
                Type? elementType = buffer.GetType().GetElementType();

                if (elementType == null || !elementType.IsValueType)
                {
                    throw (new ArgumentException("Invalid buffer passed", nameof(buffer))).SetExceptionSource(_parentState.Name);
                }

                RaiseExceptionIfDisposed();
                RaiseExceptionIfNotWritable();

                // Determine the number of bytes that is needed to store the buffer.
                var typeSize = Marshal.SizeOf(elementType);
                var numElements = buffer.GetLength(0);
                // Same sizing as Read: a double[3] gives 3 * 8 = 24 bytes written to the register.
                var actualBufferSize = (numElements * typeSize);

                // Writing values from a managed BUFFER.
                // Pin down the array.
                using (ScopedBufferFixation fix = new ScopedBufferFixation(buffer!))
                {
                    if (fix.PointerToBuffer == IntPtr.Zero)
                    {
                        throw (new InvalidOperationException("Could not pin buffer.")).SetExceptionSource(_parentState.Name);
                    }
                    _register?.Set(fix.PointerToBuffer, actualBufferSize, true);
                }
            }
        }

        /// <summary>
        /// Disposal and readability failures still throw because they sit outside the try. Both a
        /// missing register and a native exception yield 0, so 0 alone does not separate an empty
        /// register from a failure.
        /// </summary>
        public virtual long GetLength()
        {
            lock (_parentState)
            {
                RaiseExceptionIfDisposed();
                RaiseExceptionIfNotReadable();

                try
                {
                    if (_register == null)
                    {
                        return 0;
                    }
                    return _register.GetLength();
                }
                catch
                {
                    return 0;
                }

            }
        }

        #endregion

        #region Member Variables

        // Underlying pylon object for this parameter.
        private IRegister _register;
        bool _disposed;
        #endregion
    }

}
