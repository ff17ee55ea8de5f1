/*
 * Wraps a byte sequence as an immutable value whose equality and hash depend on its contents, and
 * lets nullable byte arrays convert to nullable Binary values. The constructor copies its input,
 * so later writes to the caller's array don't change the value. A default instance has no buffer,
 * and every reader treats that as an empty sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Starcounter.Database
{
    public struct Binary : IEnumerable<byte>
    {
        private byte[] buffer;
        private static byte[] EmptyBuffer => Array.Empty<byte>();

        public Binary(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            this.buffer = bytes.AsSpan().ToArray();
        }

        /// <summary>
        /// A null array becomes a null Binary? instead of reaching the constructor, which would
        /// throw.
        /// </summary>
        public static implicit operator Binary?(byte[] bytes)
        {
            return FromBytesOrDefault(bytes);
        }

        public static bool operator ==(Binary a, Binary b) => Compare(a, b);

        public static bool operator !=(Binary a, Binary b) => !Compare(a, b);

        public static Binary? FromBytesOrDefault(byte[] bytes) =>
            bytes == null
                ? default(Binary?)
                : new Binary(bytes);

        /// <summary>
        /// For a default instance the null buffer converts to an empty span, so equality and
        /// indexing see zero bytes.
        /// </summary>
        public ReadOnlySpan<byte> AsSpan() => this.buffer;

        public int Length => GetBufferOrEmpty().Length;

        public override string ToString() => BitConverter.ToString(GetBufferOrEmpty());

        public override bool Equals(object obj)
        {
            if (obj is Binary other)
            {
                return Compare(this, other);
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hash = 17;
            foreach (var value in GetBufferOrEmpty())
            {
                // For bytes {1, 2}: (17*31+1)*31+2 = 16370; unchecked lets long inputs wrap around
                // instead of throwing on overflow.
                hash = unchecked(hash * 31 + value);
            }
            return hash;
        }

        /// <summary>
        /// Convert <see cref="Binary"/> byte buffer to managed byte array.
        /// </summary>
        public byte[] ToArray() => AsSpan().ToArray();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public IEnumerator<byte> GetEnumerator() => ((IEnumerable<byte>)GetBufferOrEmpty()).GetEnumerator();

        /// <summary>
        /// An out-of-range index throws from the span, including any index on a default instance.
        /// </summary>
        public byte this[int i] => AsSpan()[i];

        private byte[] GetBufferOrEmpty() => this.buffer ?? EmptyBuffer;

        private static bool Compare(Binary a, Binary b)
        {
            var aSpan = a.AsSpan();
            var bSpan = b.AsSpan();
            return aSpan.SequenceEqual(bSpan);
        }
    }


    public static class BinaryExtensions
    {
        /// <summary>
        /// Convert <see cref="Binary"/> nullable type to <see cref="ReadOnlySpan{Byte}"/> or null if <see cref="Binary"/> is null.
        /// </summary>
        public static ReadOnlySpan<byte> AsSpanOrDefault(this Binary? binary)
        {
            if (binary.HasValue)
            {
                return binary.Value.AsSpan();
            }
            // The default span is empty, so callers of this method can't tell a null Binary from
            // an empty one.
            return default;
        }

        /// <summary>
        /// Convert nullable <see cref="Binary"/> to managed buffer array or null if <see cref="Binary"/> is null.
        /// </summary>
        public static byte[] ToArray(this Binary? binary)
        {
            if (binary.HasValue)
            {
                return binary.Value.ToArray();
            }
            // Unlike AsSpanOrDefault, this keeps null distinct from an empty array.
            return null;
        }
    }
}
