/*
 * Wraps a port node of a node map so callers can read and write raw bytes at a device address. The
 * data can come from an unmanaged pointer or from a slice of a managed value-type array. Attach
 * binds the port; until then the pointer overloads and the array read do nothing, while the array
 * write throws. Each transfer validates its arguments, then locks the shared parent state tracker,
 * checks disposal and passes byte counts to the port. The array overloads pin the array with
 * ScopedBufferFixation only for the duration of the transfer.
 */
#pragma warning disable 1591

using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Basler.Pylon.Properties;
using Basler.Pylon.Internals.Native;
using Basler.Pylon.Internals.Enums;

namespace Basler.Pylon.Internals
{
    internal class GenApiPortParameter : GenApiParameter, IRawParameter
    {
        public GenApiPortParameter(String name, String wrapperName, ObjectStateTracker parentState)
            : base(name, wrapperName, parentState)
        {
        }


        /// <summary>
        /// Only the first call does any work. The port is released only on explicit disposal, then
        /// the base class runs its own cleanup, and the flag turns any later call into a no-op.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed) {
                if (disposing) {
                    _port?.Dispose();
                    _port = null;
                }
                base.Dispose(disposing);
                _disposed = true;
            }
        }

        /// <summary>
        /// Looks up the port node in the given node map and returns false when it cannot be bound,
        /// which leaves _port null.
        /// </summary>
        public override bool Attach(INodeMap nodeMap)
        {
            _port = AttachImpl<IPort>(nodeMap);
            return (_port != null);
        }

        public virtual void ReadRaw(Int64 address, IntPtr buffer, Int64 bufferSize)
        {
            // A zero-length request returns before any validation, so even a zero pointer is
            // accepted when bufferSize is 0.
            if (bufferSize == 0) { return; }   // nothing to do

            if (bufferSize < 0) {
                throw new ArgumentException(Resources.Exception_ArgumentMustNotBeNegative, "bufferSize")
                      .SetExceptionSource(_parentState.Name);
            }

            if (buffer == IntPtr.Zero) {
                throw new ArgumentNullException("buffer", Resources.Exception_InvalidBufferPassed)
                    .SetExceptionSource(_parentState.Name);
            }


            // Locking the parent tracker serializes this transfer with every other call that locks
            // the same tracker; the disposal check happens inside the lock.
            lock (_parentState) {
                RaiseExceptionIfDisposed();
                _port?.Read(buffer, address, bufferSize);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:ReviewVisibleDelegatesForNullArguments",
            Justification="The check for null arguments is performed explicitly.")]
        public virtual void ReadRaw<T>(Int64 address, ref T[] buffer, int startIndex, int length)
        {
            // As with the pointer overload, length 0 returns at once, before buffer is checked for
            // null.
            if (length == 0) { return; }   // nothing to do

            if (length < 0) {
                throw new ArgumentException(Resources.Exception_ArgumentMustNotBeNegative, "length")
                  .SetExceptionSource(_parentState.Name);
            }

            if (buffer == null) {
                throw new ArgumentNullException("buffer", Resources.Exception_InvalidBufferPassed)
                                                        .SetExceptionSource(_parentState.Name);
            }

            if ((!buffer.GetType().IsArray) || (buffer.Rank != 1)) {
                throw new ArgumentException(Resources.Exception_InvalidBufferPassed, "buffer")
                                .SetExceptionSource(_parentState.Name);
            }

            var elemType = buffer.GetType().GetElementType();
            if (elemType == null) {
                 throw new ArgumentNullException("elemType", Resources.Exception_InvalidBufferPassed)
                                .SetExceptionSource(_parentState.Name);
            }
            // The element type must be a value type so that Marshal.SizeOf yields a fixed byte
            // size and the array can be pinned as one contiguous block.
            if (!elemType.IsValueType) {
                throw new ArgumentException(Resources.Exception_InvalidBufferPassed, "buffer")
                               .SetExceptionSource(_parentState.Name);
            }


            if (length > buffer.GetLength(0)) {
                throw new ArgumentException("Invalid length passed.", "length")
                                .SetExceptionSource(_parentState.Name);
            }


            // Together with the length check this keeps the slice inside the array: for a
            // 10-element array and length 4, startIndex may range from 0 to 6.
            if (startIndex < 0 || startIndex > (buffer.GetLength(0) - length)) {
                throw new ArgumentOutOfRangeException("startIndex", Resources.Exception_InvalidStartIndexPassed)
                                .SetExceptionSource(_parentState.Name);
            }

            // The unmanaged size of one element turns the element counts below into byte counts.
            var elementSize = Marshal.SizeOf(elemType);

            lock (_parentState) {
                RaiseExceptionIfDisposed();

                // Convert lengths in bytes.
                var startOffset = startIndex * elementSize;
                // For an int array with startIndex 2 and length 5, elementSize is 4, so the read
                // starts 8 bytes into the array and transfers 20 bytes.
                var sizeInBytes = length * elementSize;

                // Pinning stops the garbage collector from moving the array while the native port
                // writes into it, and the using block unpins it even if the read throws.
                using( ScopedBufferFixation mem = new ScopedBufferFixation(buffer)) {

                    // A zero pointer means pinning produced no address, so no transfer is
                    // attempted.
                    if (mem.PointerToBuffer == IntPtr.Zero) {
                        throw new InvalidOperationException(Resources.Exception_PinningBufferFailed)
                                    .SetExceptionSource(_parentState.Name);
                    }


                    // Offset pointer to bufferData according to the given startIndex.
                    var destPtr = IntPtr.Add(mem.PointerToBuffer, startOffset);

                    _port?.Read(destPtr, address, sizeInBytes);
                }
            }

        }


        public virtual void WriteRaw(Int64 address, IntPtr buffer, Int64 bufferSize)
        {

            // Zero-size writes return before the pointer is validated.
            if (bufferSize == 0) { return; }   // nothing to do

            if (bufferSize < 0) {
                throw new ArgumentException(Resources.Exception_ArgumentMustNotBeNegative, "bufferSize")
                                .SetExceptionSource(_parentState.Name);
            }

            if (buffer == IntPtr.Zero) {
                throw new ArgumentNullException("buffer", Resources.Exception_InvalidBufferPassed)
                                .SetExceptionSource(_parentState.Name);

            }
            // Uses the same locking and disposal check as ReadRaw; if no port is attached, the
            // write is skipped.
            lock (_parentState) {
                RaiseExceptionIfDisposed();
                _port?.Write(buffer, address, bufferSize);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:ReviewVisibleDelegatesForNullArguments",
            Justification="The check for null arguments is performed explicitly.")]
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times",
            Justification="By Design. The object bufferData is disposed even in case of exceptions and in the function call itself.")]
        public virtual void WriteRaw<T>(Int64 address, T[] buffer, int startIndex, int length)
        {
            if (length == 0) { return; }   // nothing to do

            if (length < 0) {
                throw new ArgumentException(Resources.Exception_ArgumentMustNotBeNegative, "length")
                                .SetExceptionSource(_parentState.Name);
            }

            if (buffer == null) {
                throw new ArgumentNullException("buffer", Resources.Exception_InvalidBufferPassed)
                                .SetExceptionSource(_parentState.Name);;
            }

            if ((!buffer.GetType().IsArray) || (buffer.Rank != 1)) {
                throw new ArgumentException(Resources.Exception_InvalidBufferPassed, "buffer")
                                .SetExceptionSource(_parentState.Name);;
            }

            var elemType = buffer.GetType().GetElementType();
            if (elemType == null) {
                throw new ArgumentException(Resources.Exception_InvalidBufferPassed, "buffer")
                            .SetExceptionSource(_parentState.Name);;
            }

            if (!elemType.IsValueType) {
                throw new ArgumentException(Resources.Exception_InvalidBufferPassed, "buffer")
                            .SetExceptionSource(_parentState.Name);;
            }


            if (length > buffer.GetLength(0)) {
                throw new ArgumentException(Resources.Exception_InvalidBufferPassed, "buffer")
                            .SetExceptionSource(_parentState.Name);;
            }

            // For a C# T[] the lower bound is 0, so this reduces to the same range check as in
            // ReadRaw<T>. The same lower bound is subtracted again when the byte offset is
            // computed.
            var lowerBound = buffer.GetLowerBound(0);
            if (startIndex < lowerBound || startIndex > (lowerBound + buffer.GetLength(0) - length)) {
                throw new ArgumentOutOfRangeException("startIndex", Resources.Exception_InvalidStartIndexPassed)
                            .SetExceptionSource(_parentState.Name);;
            }

            // Unlike the other transfer methods, this one refuses to run without an attached port,
            // and the check happens before the lock is taken.
            if (_port == null) {
                throw new InvalidOperationException(Resources.Exception_PortNotInitialized);
            }

            var elementSize = Marshal.SizeOf(elemType);

            lock(_parentState) {
                RaiseExceptionIfDisposed();

                // Convert lengths in bytes.
                var startOffset = (startIndex - buffer.GetLowerBound(0)) * elementSize;
                var sizeInBytes = length * elementSize;

                // The source array stays pinned while the native port reads from it and is
                // unpinned when the block exits, including on an exception.
                using( ScopedBufferFixation mem = new ScopedBufferFixation(buffer)) {

                    if (mem.PointerToBuffer == IntPtr.Zero) {
                        throw new InvalidOperationException(Resources.Exception_PinningBufferFailed)
                                        .SetExceptionSource(_parentState.Name);;
                    }

                    // Offset pointer to bufferData according to the given startIndex.
                    var sourcePtr = IntPtr.Add(mem.PointerToBuffer, startOffset);

                    _port.Write(sourcePtr, address, sizeInBytes);
                }
            }
        }

        /// <summary>
        /// Parsing a text value is not supported for a raw port. Disposal is checked first, so a
        /// disposed parameter reports that instead of NotSupportedException.
        /// </summary>
        public override void ParseAndSetValue(string value)
        {
            RaiseExceptionIfDisposed();

            throw new NotSupportedException(Resources.Exception_OperationNotSupported)
                                   .SetExceptionSource(_parentState.Name);;

        }

        /// <summary>
        /// A port has no single value to expose, so its object view is always null.
        /// </summary>
        protected override Object GetValueAsObject()
        {
            return null;
        }

        /// <summary>
        /// Null until Attach finds the node, and set back to null on explicit disposal.
        /// </summary>
        private IPort? _port;
        private bool _disposed = false;
    }
}
