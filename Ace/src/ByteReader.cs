/*
 * Walks a byte array through a cursor, reading variable-length signed numbers, NUL-terminated
 * UTF-8 strings, and offsets that start new readers on the same array. Each reader shares the
 * array and keeps only its own position, so Clone and SkipElements give independent cursors.
 * Malformed data throws InternalErrorException with a fixed code.
 */
using System;
using System.Text;
using Ace;

internal sealed partial class ByteReader {
    private readonly byte[] data;
    private int position;

    internal ByteReader(byte[] data, int position) {
        // Position 0 and positions past the last byte are rejected, so offset 0 never starts a
        // reader.
        if (position <= 0) {
            throw new Ace.InternalErrorException(12722688);
        }
        if (position >= data.Length) {
            throw new Ace.InternalErrorException(12722689);
        }
        this.data = data;
        this.position = position;
    }

    internal int GetPosition() {
        return this.position;
    }

    public ByteReader Clone() {
        return new ByteReader(this.data, this.position);
    }

    internal ByteReader SkipElements(int count, int size) {
        return new ByteReader(this.data, this.position + count * size);
    }

    internal bool IsNull() {
        if (this.position >= this.data.Length) {
            throw new Ace.InternalErrorException(12723981);
        }
        return this.data[this.position] == 0;
    }

    internal bool IsSignSet() {
        if (this.position >= this.data.Length) {
            throw new Ace.InternalErrorException(13043968);
        }
        return (this.data[this.position] & 0x40) != 0;
    }

    /// <summary>
    /// Moves past one number: each byte with the 0x80 bit set, plus the first byte without it.
    /// </summary>
    internal ByteReader SkipVarint() {
        while ((this.data[this.position++] & 0x80) != 0) {
        }
        return this;
    }

    internal int ReadLength(bool allowZero) {
        int length = decimal.ToInt32(this.ReadBounded(decimal.Zero, this.data.Length - 1));
        // Values 1..15 always fail, and 0 passes only when allowZero is set, so a length or offset
        // is either zero or at least 16.
        if (length < 16) {
            if (!allowZero || (allowZero && length != 0)) {
                throw new Ace.InternalErrorException(12845824);
            }
        }
        return length;
    }

    internal int ReadInt32() {
        return decimal.ToInt32(this.ReadBounded(decimal.Zero, int.MaxValue));
    }

    internal ByteReader ReadSubReader() {
        int offset = this.ReadLength(false);
        return new ByteReader(this.data, offset);
    }

    internal string ReadString() {
        int start = this.position;
        while (this.data[this.position] != 0) {
            this.position++;
            if (this.position >= this.data.Length) {
                throw new Ace.InternalErrorException(12722704);
            }
        }
        // The position stays on the terminating zero byte, which the string excludes.
        return Encoding.UTF8.GetString(this.data, start, this.position - start);
    }

    /// <summary>
    /// Compares the NUL-terminated string at the position with other without moving: -1 if the
    /// stored string ends first, the byte difference at a mismatch, 0 if equal, 1 if stored is
    /// longer.
    /// </summary>
    internal int Compare(byte[] other) {
        int length = other.Length;
        for (int i = 0; i < length; i++) {
            if (this.position + i >= this.data.Length) {
                throw new Ace.InternalErrorException(12722944);
            }
            int difference = this.data[this.position + i];
            if (difference == 0) {
                return -1;
            }
            difference -= other[i];
            if (difference != 0) {
                return difference;
            }
        }
        if (this.position + length >= this.data.Length) {
            throw new Ace.InternalErrorException(12722945);
        }
        if (this.data[this.position + length] == 0) {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// The first byte carries the sign bit 0x40 and six value bits, each further byte adds seven
    /// bits most significant first, and 0x80 marks a following byte; 0x81 0x05 gives 1 x 128 + 5 =
    /// 133, and 0x7F gives -64 + 63 = -1.
    /// </summary>
    internal decimal ReadBounded(decimal minimum, decimal maximum) {
        if (this.position >= this.data.Length) {
            throw new Ace.InternalErrorException(12846338);
        }
        decimal value = default(decimal);
        Predicate<decimal> overflows = PredicateCache.ContinuationPredicate ?? (PredicateCache.ContinuationPredicate = new Predicate<decimal>(PredicateCache.Instance.TestContinuation));
        if ((this.data[this.position] & 0x40) != 0) {
            value = new decimal(-64);
            overflows = PredicateCache.SignedPredicate ?? (PredicateCache.SignedPredicate = new Predicate<decimal>(PredicateCache.Instance.TestSigned));
        }
        value += (uint)((byte)(this.data[this.position] & 0x3f));
        while ((this.data[this.position++] & 0x80) != 0) {
            if (this.position >= this.data.Length) {
                throw new Ace.InternalErrorException(12846340);
            }
            // The test runs before the shift, so a value that would leave decimal's range throws
            // instead of overflowing.
            if (overflows(value)) {
                throw new Ace.InternalErrorException(12846341);
            }
            value *= new decimal(128);
            value += (uint)((byte)(this.data[this.position] & 0x7f));
        }
        if (value < minimum || value > maximum) {
            throw new Ace.InternalErrorException(12846342);
        }
        return value;
    }

    [Serializable]
    private sealed partial class PredicateCache {
        public static Predicate<decimal> ContinuationPredicate;
        public static Predicate<decimal> SignedPredicate;
        public static readonly ByteReader.PredicateCache Instance = new ByteReader.PredicateCache();

        public PredicateCache() {
        }
    }
}
