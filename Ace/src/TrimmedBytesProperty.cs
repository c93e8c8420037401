/*
 * Handles a fixed-size byte field whose content ends at the first zero byte. Reads trim the bytes
 * there before Interpret. Writes zero-pad shorter values up to the capacity that GetOffset
 * reports. WriteTo stores that GetOffset result as the length at slot 0 of the attribute map.
 */
using System;
using Ace;

internal sealed class TrimmedBytesProperty : BaseBytesProperty {
    internal TrimmedBytesProperty(TableReader table, BitRecord record, ByteStreamReader reader) : base(table, record, reader) {
    }

    internal override void WriteTo(AttributeMap attributes, ByteStreamReader reader) {
        int length = this.GetOffset(reader);
        base.WriteLength(attributes, 0, length);
    }

    internal override Ace.PropertyStatus GetStatus(ByteStreamReader reader, int index) {
        // A GetOffset of -1 marks a field with no place; it is reported as Disabled without
        // reading any bytes.
        if (this.GetOffset(reader.Clone()) != -1) {
            return this.Interpret(this.TrimAtNull(reader, index));
        }
        return Ace.PropertyStatus.Disabled;
    }

    internal override object GetValueOrDefault(ByteStreamReader reader, int index, object defaultValue) {
        return this.Interpret(this.TrimAtNull(reader, index), defaultValue);
    }

    protected internal override void SetBytes(ByteStreamReader reader, int index, byte[] value) {
        int capacity = this.GetOffset(reader.Clone());
        if (capacity == -1) {
            throw new global::System.InvalidOperationException(ExceptionMessages.GetText13());
        }
        if (capacity < value.Length) {
            throw new global::System.ArgumentException(ExceptionMessages.GetText17());
        }
        // Padding happens only for shorter input; a value of exactly the capacity is written from
        // the caller's own array.
        if (capacity > value.Length) {
            byte[] padded = new byte[capacity];
            global::System.Buffer.BlockCopy(value, 0, padded, 0, value.Length);
            value = padded;
        }
        this.WriteBytes(reader, index, value);
    }

    /// <summary>
    /// Returns a new array holding the bytes before the first zero, so a leading zero gives an
    /// empty array; bytes 41 42 00 43 give 41 42. When there is no zero, the array from ReadBytes
    /// is returned as it is.
    /// </summary>
    private byte[] TrimAtNull(ByteStreamReader reader, int index) {
        byte[] bytes = this.ReadBytes(reader, index);
        for (int i = 0; i < bytes.Length; i++) {
            if (bytes[i] == 0) {
                byte[] trimmed = new byte[i];
                if (i > 0) {
                    global::System.Buffer.BlockCopy(bytes, 0, trimmed, 0, i);
                }
                return trimmed;
            }
        }
        return bytes;
    }
}
