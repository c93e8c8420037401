/*
 * Maps a four-byte field to an IPv4 address. GetStatus checks the field's size first. GetValue
 * converts the stored bytes to the requested type, and SetValue turns an IPAddress, string or byte
 * array into four bytes before writing.
 */
using System;
using System.Net;
using Ace;

/// <summary>
/// An IPv4 address in a field of four bytes, in network order: read as an IPAddress (no type),
/// string or byte[]; written from any of them.
/// </summary>
internal sealed class IPv4Property : RecordAccessorBase
{
    internal IPv4Property(TableReader table, BitRecord record, ByteStreamReader reader)
        : base(table, record)
    {
    }

    internal override void WriteAttributes(AttributeMap attributes, ByteStreamReader reader)
    {
        attributes.WithSubject(StringTable.Get(868782196));
    }

    internal override PropertyStatus GetStatus(ByteStreamReader reader, int index)
    {
        // A size of -1 marks the field as disabled. Any size other than 4 is an internal error.
        int size = GetOffset(reader);
        if (size == -1)
        {
            return PropertyStatus.Disabled;
        }
        if (size != 4)
        {
            throw new InternalErrorException("IPv4 field of " + size + " bytes");
        }
        return PropertyStatus.Ok;
    }

    internal override object GetValue(ByteStreamReader reader, int index, object type)
    {
        byte[] bytes = ReadBytes(reader, index);
        // A null type returns an IPAddress. A string type returns the dotted form, for example
        // 10.0.0.1.
        if (type == null || type == typeof(IPAddress))
        {
            return new IPAddress(bytes);
        }
        if (type == typeof(string))
        {
            return new IPAddress(bytes).ToString();
        }
        if (type == typeof(byte[]))
        {
            return bytes;
        }
        throw new ArgumentException(ExceptionMessages.GetText24(), nameof(type));
    }

    internal override void SetValue(ByteStreamReader reader, int index, object value)
    {
        IPAddress address = value as IPAddress;
        string text = value as string;
        byte[] bytes = value as byte[];
        // A string is parsed first, and the address then supplies its bytes. An IPv6 address
        // therefore reaches the length check with 16 bytes and is rejected there.
        if (text != null)
        {
            address = IPAddress.Parse(text);
        }
        if (address != null)
        {
            bytes = address.GetAddressBytes();
        }
        // This is reached when the value is null or none of the three accepted types.
        if (bytes == null)
        {
            throw new ArgumentException(ExceptionMessages.GetText24(), nameof(value));
        }
        if (bytes.Length != 4)
        {
            throw new ArgumentOutOfRangeException(nameof(value), value, ExceptionMessages.GetText25());
        }
        WriteBytes(reader, index, bytes);
    }
}
