/*
 * Stores a length-prefixed value in a fixed-size field by overriding the status, read and write
 * hooks of BaseBytesProperty; GetOffset gives the field size, and -1 marks a disabled field.
 */
using System;
using Ace;

/// <summary>
/// A byte string of variable length inside a field of fixed size: the first byte holds the length,
/// the bytes follow, the rest is zero.
/// </summary>
internal sealed class BoundedBytesProperty : BaseBytesProperty
{
    internal BoundedBytesProperty(TableReader table, BitRecord record, ByteStreamReader reader)
        : base(table, record, reader)
    {
    }

    internal override void WriteDescription(AttributeMap attributes, ByteStreamReader reader)
    {
        // One byte of the field holds the length, so a 16-byte field allows 0..15 bytes.
        WriteLength(attributes, 0, GetOffset(reader) - 1);
    }

    internal override PropertyStatus CheckStatus(ByteStreamReader reader, int index)
    {
        if (GetOffset(reader.Clone()) == -1)
        {
            return PropertyStatus.Disabled;
        }
        byte[] bytes = ReadBytes(reader, index);
        // The length byte must be below the field size: in a 5-byte field 4 is Ok and 5 is
        // Invalid.
        return bytes[0] < bytes.Length ? PropertyStatus.Ok : PropertyStatus.Invalid;
    }

    internal override object ReadValue(ByteStreamReader reader, int index, object type)
    {
        byte[] bytes = ReadBytes(reader, index);
        if (bytes[0] >= bytes.Length)
        {
            throw new InvalidOperationException(ExceptionMessages.GetText21());
        }
        byte[] value = new byte[bytes[0]];
        Buffer.BlockCopy(bytes, 1, value, 0, value.Length);
        return Interpret(value, type);
    }

    protected internal override void SetBytes(ByteStreamReader reader, int index, byte[] value)
    {
        int size = GetOffset(reader.Clone());
        if (size == -1)
        {
            throw new InvalidOperationException(ExceptionMessages.GetText13());
        }
        // The value must fit both the field after its length byte and the range of that single
        // byte.
        if (value.Length > size - 1 || value.Length > 0xFF)
        {
            throw new ArgumentException(ExceptionMessages.GetText17());
        }
        // The new array starts zeroed, so ab in a 5-byte field becomes 2, a, b, 0, 0.
        byte[] bytes = new byte[size];
        bytes[0] = (byte)value.Length;
        Buffer.BlockCopy(value, 0, bytes, 1, value.Length);
        WriteBytes(reader, index, bytes);
    }
}
