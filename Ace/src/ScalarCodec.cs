using System;
using System.Globalization;
using Ace;

/// <summary>
/// A fixed-point number: the field holds value x 10^scale as an integer of the codec's sign. Type
/// record: default record, codec (0 unsigned, 1 signed), scale. Read as decimal (no type), double or
/// string.
/// </summary>
internal sealed class ScalarCodec : NumericPropertyBase
{
    private readonly Codec valueCodec;
    private readonly decimal factor;

    internal ScalarCodec(TableReader table, BitRecord record, ByteStreamReader reader)
        : base(table, record, reader)
    {
        this.valueCodec = Codec.ForKind(reader.ReadInt32());
        int scale = reader.ReadInt32();
        if (scale < 0 || scale > 18)
        {
            throw new InternalErrorException("scale " + scale);
        }
        this.factor = (decimal)Math.Pow(10, scale);
    }

    internal override void WriteAttributes(AttributeMap attributes, ByteStreamReader reader)
    {
        attributes.WithKey(StringTable.sp(868783943));
        WriteFlag(attributes);
        int length = GetLength(reader);
        attributes.WithTarget((valueCodec.GetMaxValue(length) / factor).ToString(CultureInfo.InvariantCulture) + ":" +
            (valueCodec.GetMinValue(length) / factor).ToString(CultureInfo.InvariantCulture));
    }

    internal override object GetValue(ByteStreamReader reader, int index, object type)
    {
        int length = GetLength(reader.Clone());
        long raw = ReadInt64(reader, index);
        if (MatchesDefault(raw))
        {
            return null;
        }
        decimal value = valueCodec.Clamp(length, raw) / factor;
        if (type == null || type == typeof(decimal))
        {
            return value;
        }
        if (type == typeof(double))
        {
            return (double)value;
        }
        if (type == typeof(string))
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
        throw new ArgumentException(ExceptionMessages.GetText24(), nameof(type));
    }

    protected override long ConvertValue(int length, object value)
    {
        string text = value as string;
        decimal number = text != null ? decimal.Parse(text, CultureInfo.InvariantCulture) : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        decimal scaled = number * factor;
        if (scaled != decimal.Truncate(scaled) || scaled < valueCodec.GetMaxValue(length) || scaled > valueCodec.GetMinValue(length))
        {
            throw new ArgumentOutOfRangeException(nameof(value), value, ExceptionMessages.GetText25());
        }
        return valueCodec.Encode(length, (long)scaled);
    }
}
