using System;
using Ace;

/// <summary>
/// A name of the driver's string table (a message or value name) held as its string offset:
/// read as the name (no type or string) or the offset; written from a name or an offset.
/// </summary>
internal sealed class ReferenceField : NumericPropertyBase
{
    internal ReferenceField(TableReader table, BitRecord record, ByteStreamReader reader)
        : base(table, record, reader)
    {
    }

    internal override void WriteAttributes(AttributeMap attributes, ByteStreamReader reader)
    {
        WriteFlag(attributes);
    }

    internal override object GetValue(ByteStreamReader reader, int index, object type)
    {
        long raw = ReadInt64(reader, index);
        if (MatchesDefault(raw) || raw == 0)
        {
            return null;
        }
        if (type == null || type == typeof(string))
        {
            return store.ReadRecord((int)raw).ReadAsciiString();
        }
        return ConvertToType(raw, type);
    }

    protected override long ConvertValue(int length, object value)
    {
        string text = value as string;
        if (text == null)
        {
            return Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        int offset = store.FindStringIndex(text);
        if (offset == 0 || length < 64 && offset >> length != 0)
        {
            throw new ArgumentOutOfRangeException(nameof(value), value, ExceptionMessages.GetText25());
        }
        return offset;
    }
}
