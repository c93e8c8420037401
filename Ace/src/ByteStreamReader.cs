/*
 * Reads values from a byte array at a moving position: variable-length signed integers,
 * zero-terminated byte strings and length-prefixed byte blocks. Each read advances the position
 * past what it consumed and throws InternalErrorException when it would run past the end.
 * ReadOptionalReader follows a stored offset to a second reader over the same array, and
 * CompareWith tests the string at the position without moving.
 */
using System;
using Ace;

internal sealed class ByteStreamReader {
    private readonly byte[] data;
    private int position;

    /// <summary>
    /// The start must lie in 1..data.Length-1, which leaves offset 0 free to mean "no reader" in
    /// ReadOptionalReader.
    /// </summary>
    internal ByteStreamReader(byte[] data, int position) {
        if (position <= 0) {
            throw new Ace.InternalErrorException(9569805);
        }
        if (position >= data.Length) {
            throw new Ace.InternalErrorException(9569806);
        }
        this.data = data;
        this.position = position;
    }

    internal int GetPosition() {
        return this.position;
    }

    public ByteStreamReader Clone() {
        return new ByteStreamReader(this.data, this.position);
    }

    internal int ReadInt32() {
        // Reads the full 64-bit form and rejects any value outside the int range rather than
        // truncating it.
        long value = this.ReadInt64();
        if (value < -2147483648L || value > 2147483647L) {
            throw new Ace.InternalErrorException(9569797);
        }
        return (int)value;
    }

    internal long ReadInt64() {
        if (this.position >= this.data.Length) {
            throw new Ace.InternalErrorException(9569800);
        }
        // The header byte holds the sign in bit 7, the count (0..7) of further big-endian bytes in
        // bits 4-6, and the highest four bits of the magnitude in its low nibble. Example: 0x92
        // 0x34 means one extra byte, (2 << 8) | 0x34 = 564, and the sign bit makes it -564.
        int header = this.data[this.position++];
        long value = header & 0xF;
        int extraBytes = header >> 4 & 0x7;
        for (int i = 1; i <= extraBytes; i++) {
            if (this.position >= this.data.Length) {
                throw new Ace.InternalErrorException(9569801);
            }
            value = value << 8 | this.data[this.position++];
        }
        if ((header & 0x80) != 0) {
            value = -value;
        }
        return value;
    }

    internal string ReadAsciiString() {
        global::System.Text.StringBuilder builder = new global::System.Text.StringBuilder();
        while (true) {
            if (this.position >= this.data.Length) {
                throw new Ace.InternalErrorException(9569804);
            }
            // Each byte becomes the char with the same code; the terminating zero is consumed but
            // not appended.
            byte current = this.data[this.position++];
            if (current == 0) {
                break;
            }
            builder.Append((char)current);
        }
        return builder.ToString();
    }

    internal byte[] ReadBytes() {
        int length = this.ReadInt32();
        if (length < 0) {
            throw new Ace.InternalErrorException(9569798);
        }
        // The block must fit in what remains of the array; a zero length yields an empty array.
        if (this.position + length > this.data.Length) {
            throw new Ace.InternalErrorException(9569799);
        }
        byte[] result = new byte[length];
        global::System.Buffer.BlockCopy(this.data, this.position, result, 0, length);
        this.position += length;
        return result;
    }

    internal ByteStreamReader ReadOptionalReader() {
        // The int is an absolute offset into the same array; the new reader starts there, while
        // this one only moves past the offset.
        int offset = this.ReadInt32();
        if (offset == 0) {
            return null;
        }
        return new ByteStreamReader(this.data, offset);
    }

    /// <summary>
    /// Compares the zero-terminated string at the position with other without moving. It returns
    /// the first differing byte minus char, -1 when the stored string ends first, 1 when it runs
    /// longer, and 0 when they are equal.
    /// </summary>
    internal int CompareWith(string other) {
        int length = other.Length;
        for (int i = 0; i < length; i++) {
            if (this.position + i >= this.data.Length) {
                throw new Ace.InternalErrorException(9569802);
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
        // After a full match, the terminator byte must still lie within the array.
        if (this.position + length >= this.data.Length) {
            throw new Ace.InternalErrorException(9569803);
        }
        if (this.data[this.position + length] == 0) {
            return 0;
        }
        return 1;
    }
}
