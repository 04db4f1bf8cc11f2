using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Buffers {
    /// <summary>
    /// Provides helper methods for reinterpreting memory of one type as another.
    /// </summary>
    internal sealed class BufferAccess {
        /// <summary>
        /// Casts a value of type <typeparamref name="TFrom"/> to a <see cref="ReadOnlySpan{T}"/> of type <typeparamref name="TTo"/>.
        /// </summary>
        /// <typeparam name="TFrom">The type of data in the source.</typeparam>
        /// <typeparam name="TTo">The type of data in the destination <see cref="ReadOnlySpan{T}"/>.</typeparam>
        /// <param name="buffer">The source value, of type <typeparamref name="TFrom"/>.</param>
        /// <param name="length">The length of the new <see cref="ReadOnlySpan{T}"/>.</param>
        /// <returns>A converted <see cref="ReadOnlySpan{T}"/>.</returns>
        /// <remarks>
        /// <para>
        /// This method should be used with caution. It is strongly recommended that this method be used with
        /// Plain Old Data (POD) primitives and custom structures.
        /// </para>
        /// </remarks>
        internal static ReadOnlySpan<TTo> CreateSpan<TFrom, TTo>(in TFrom buffer, int length) {
            // No size or bounds check is made: length counts TTo elements, and length times the
            // size of TTo must not exceed the size of TFrom, or the span reads past the value.
            return MemoryMarshal.CreateReadOnlySpan(ref Unsafe.As<TFrom, TTo>(ref Unsafe.AsRef(in buffer)), length);
        }

        /// <summary>
        /// elementOffset counts TTo elements, not bytes, from the start of source; it is not
        /// range-checked, so the caller must keep it inside the underlying storage.
        /// </summary>
        internal static ref TTo ElementRef<TFrom, TTo>(ref TFrom source, int elementOffset) {
            return ref Unsafe.Add(ref Unsafe.As<TFrom, TTo>(ref source), elementOffset);
        }
    }
}
