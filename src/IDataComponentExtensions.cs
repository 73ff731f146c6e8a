using System;
using System.Runtime.InteropServices;

namespace Basler.Pylon
{
    /// <summary>
    /// All spans alias the component's buffer without copying it. Typed spans drop trailing bytes
    /// that do not fill a whole T; for example, 10 bytes read as int give 2 elements.
    /// </summary>
    public static class IDataComponentExtensions {
        /// <summary>
        /// Creates a new System.Span&lt;byte> where the underlying data is the data component buffer.
        /// </summary>
        public static unsafe Span<byte> AsSpan(this IDataComponent component) {
            IntPtr pointer = component.PixelDataPointer;
            long size = component.DataSize;

            // A Span length is an int, so sizes above int.MaxValue, along with zero or negative
            // sizes and a null pointer, give an empty span instead of throwing.
            if (pointer == IntPtr.Zero || size <= 0 || size > int.MaxValue) {
                return Span<byte>.Empty;
            }

            // This span is valid only while the component's native buffer stays alive.
            return new Span<byte>((void*)pointer, (int)size);
        }

        /// <summary>
        /// Creates a new System.Span&lt;T> where the underlying data is the data component buffer.
        /// </summary>
        public static Span<T> AsSpan<T>(this IDataComponent component) where T : unmanaged
            => MemoryMarshal.Cast<byte, T>(component.AsSpan());

        /// <summary>
        /// Creates a new System.ReadOnlySpan&lt;byte> where the underlying data is the data component buffer.
        /// </summary>
        public static ReadOnlySpan<byte> AsReadOnlySpan(this IDataComponent component)
             => component.AsSpan();

        /// <summary>
        /// Creates a new System.ReadOnlySpan&lt;T> where the underlying data is the data component buffer.
        /// </summary>
        public static ReadOnlySpan<T> AsReadOnlySpan<T>(this IDataComponent component) where T : unmanaged
             => component.AsSpan<T>();
    }
}
