/*
 * Handles a numeric field whose raw bits can pass through an optional range map and carry optional
 * names; an offset of 0 means that map or name table is absent. GetValue turns raw bits into null
 * for the default, a name, a radix string or a number. ConvertValue reverses this for writes:
 * strings are tried as names first, else parsed, and numbers are unmapped. WriteAttributes
 * describes the valid values as a list of ranges and the names as value=name pairs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using InternalErrorException = Ace.InternalErrorException;
using PropertyStatus = Ace.PropertyStatus;

partial class RangeProperty : NumericPropertyBase
{
    /// <summary>
    /// The base used to parse and print string values; it must be positive. Convert.ToInt64 and
    /// Convert.ToString accept only 2, 8, 10 or 16, so other bases throw when strings are
    /// converted.
    /// </summary>
    readonly int radix;
    readonly int rangeMapOffset;
    readonly int nameTableOffset;

    internal RangeProperty(TableReader reader, BitRecord record, ByteStreamReader definition) : base(reader, record, definition)
    {
        radix = definition.ReadInt32();
        if (radix <= 0)
            throw new InternalErrorException(9570828);
        rangeMapOffset = definition.ReadInt32();
        nameTableOffset = definition.ReadInt32();
    }

    internal override void WriteAttributes(AttributeMap attributes, ByteStreamReader reader)
    {
        attributes.WithKey(StringTable.sp(868783943));
        WriteFlag(attributes);
        attributes.WithOwner(nameTableOffset == 0 ? string.Empty : DescribeNames());
        List<Range> ranges = new List<Range>();
        var bits = GetLength(reader);
        if (bits <= 0)
            throw new InternalErrorException(9570829);
        // Largest raw value the field can hold: 3 bits give 7. Lengths of 64 or more use
        // long.MaxValue, because 1L << 64 shifts by 0 in C# and would yield 0.
        long maximum = bits >= 64 ? long.MaxValue : ((1L << bits) - 1);
        if (rangeMapOffset != 0)
            CollectRanges(ranges, 0, maximum, store.ReadRecord(rangeMapOffset));
        else
            ranges.Add(new Range(0, maximum));
        Range.Sort(ranges);
        var text = new StringBuilder();
        int count = ranges.Count;
        for (int n = 0; n < count; n++)
        {
            Range range = ranges[n];
            // Formatting: a single value prints as "5", two adjacent values as "5,6", and longer
            // runs as "5:9". For example, ranges [0,0], [3,4] and [7,10] give "0,3,4,7:10".
            if (n > 0)
                text.Append(',');
            long first = range.start, last = range.end;
            text.Append(first);
            if (first != last)
            {
                ++first;
                text.Append(first == last ? ',' : ':').Append(last);
            }
        }
        attributes.WithTarget(text.ToString());
    }

    internal override PropertyStatus GetStatus(ByteStreamReader reader, int index)
    {
        var length = GetLength(reader.Clone());
        if (length == -1)
            return PropertyStatus.Disabled;
        if (length < 1 || length > 64)
            throw new InternalErrorException(9570830);
        var value = ReadBits(reader, index);
        // A value equal to the default is Ok even when unmapped. Otherwise, with a map present, a
        // value outside every map interval is Invalid.
        if (!MatchesDefault(value) && rangeMapOffset != 0 && !IsMapped(value, store.ReadRecord(rangeMapOffset)))
            return PropertyStatus.Invalid;
        return PropertyStatus.Ok;
    }

    internal override object GetValue(ByteStreamReader reader, int index, object type)
    {
        return ToValue(ReadBits(reader, index), type);
    }

    protected override long ConvertValue(int index, object value)
    {
        // Any value type is widened to Int64 and then unmapped.
        if (value is ValueType)
            return Unmap(Convert.ToInt64(value, CultureInfo.InvariantCulture));
        var text = value as string;
        if (text != null)
        {
            if (nameTableOffset != 0)
            {
                var header = new MessageHeader(store.ReadRecord(nameTableOffset));
                var stringIndex = store.FindStringIndex(text);
                if (stringIndex != 0)
                {
                    // The name table header supplies the entry count (FirstValue) and the start of
                    // a table keyed by string index (SecondValue). The matching record holds the
                    // raw Int64, which is returned without unmapping.
                    var record = store.LookupIntKey(header.FirstValue, header.SecondValue, stringIndex);
                    if (record != 0)
                        return store.ReadRecord(record).ReadInt64();
                }
            }
            return Unmap(Convert.ToInt64(text, radix));
        }
        throw new ArgumentException(ExceptionMessages.GetText24(), StringTable.sp(868783637));
    }

    protected virtual long ReadBits(ByteStreamReader reader, int index)
    {
        return ReadInt64(reader, index);
    }

    protected virtual void WriteBits(ByteStreamReader reader, int index, long value)
    {
        WriteInt64(reader, index, value);
    }

    /// <summary>
    /// The loop stops at the first entry whose low bound exceeds the value, so entries must be
    /// ascending by id. Each entry covers raw id..size and adds checksum. For example, entry 0..9
    /// with checksum 100 maps raw 5 to 105. A raw value outside every entry throws.
    /// </summary>
    static long MapValue(long value, ByteStreamReader map)
    {
        for (int count = map.ReadInt32(), n = 0; n < count; n++)
        {
            var entry = new RecordHeader2(map);
            if (value < entry.id)
                break;
            if (value <= entry.size)
                return value + entry.checksum;
        }
        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText21(), value));
    }

    /// <summary>
    /// This scans every entry without an early exit, and the first entry whose shifted interval
    /// contains the value wins. With the entry above, 105 gives raw 5.
    /// </summary>
    static long UnmapValue(long value, ByteStreamReader map)
    {
        for (int count = map.ReadInt32(), n = 0; n < count; n++)
        {
            var entry = new RecordHeader2(map);
            var raw = value - entry.checksum;
            if (raw >= entry.id && raw <= entry.size)
                return raw;
        }
        throw new ArgumentOutOfRangeException(StringTable.sp(868783626), value, ExceptionMessages.GetText25());
    }

    static bool IsMapped(long value, ByteStreamReader map)
    {
        for (int count = map.ReadInt32(), n = 0; n < count; n++)
        {
            var entry = new RecordHeader2(map);
            if (value < entry.id)
                break;
            if (value <= entry.size)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Each interval is clipped to [minimum, maximum] and added with the offset applied; empty
    /// intersections are skipped.
    /// </summary>
    static void CollectRanges(List<Range> ranges, long minimum, long maximum, ByteStreamReader map)
    {
        int count = map.ReadInt32();
        for (int n = 0; n < count; n++)
        {
            var entry = new RecordHeader2(map);
            var low = Math.Max(entry.id, minimum);
            var high = Math.Min(entry.size, maximum);
            if (low <= high)
                ranges.Add(new Range(low + entry.checksum, high + entry.checksum));
        }
    }

    object ToValue(long raw, object type)
    {
        // The default value reads as null whatever type is requested.
        if (MatchesDefault(raw))
            return null;
        // Name lookup runs only for string requests, on the unmapped raw value, using the table at
        // ThirdValue keyed by Int64.
        if (type == typeof(string) && nameTableOffset != 0)
        {
            var header = new MessageHeader(store.ReadRecord(nameTableOffset));
            var record = store.LookupLongKey(header.FirstValue, header.ThirdValue, raw);
            if (record != 0)
                return store.ReadRecord(record).ReadAsciiString();
        }
        if (rangeMapOffset != 0)
            raw = MapValue(raw, store.ReadRecord(rangeMapOffset));
        if (type == typeof(string))
            return Convert.ToString(raw, radix).ToUpper(CultureInfo.InvariantCulture);
        return NumericPropertyBase.ConvertToType(raw, type);
    }

    long Unmap(long value)
    {
        if (rangeMapOffset == 0)
            return value;
        return UnmapValue(value, store.ReadRecord(rangeMapOffset));
    }

    /// <summary>
    /// Reads FirstValue entries from the table at ThirdValue. Each entry is a name reference
    /// followed by a value reference, producing text such as "0=Off,1=On".
    /// </summary>
    string DescribeNames()
    {
        var header = new MessageHeader(store.ReadRecord(nameTableOffset));
        ByteStreamReader entries = store.ReadRecord(header.ThirdValue);
        StringBuilder text = new StringBuilder();
        for (int n = 0; n < header.FirstValue; n++)
        {
            if (n > 0)
                text.Append(',');
            string name = entries.ReadOptionalReader().ReadAsciiString();
            long value = entries.ReadOptionalReader().ReadInt64();
            text.Append(value).Append('=').Append(name);
        }
        return text.ToString();
    }

    sealed partial class Range : IComparable<Range>
    {
        internal readonly long start;
        internal readonly long end;
        internal Range(long first, long last)
        {
            start = first;
            end = last;
        }

        /// <summary>
        /// Orders by start, then by end; comparing an instance with itself short-circuits to 0.
        /// </summary>
        public int CompareTo(Range other)
        {
            if (this == other)
                return 0;
            if (start < other.start)
                return -1;
            if (start > other.start)
                return 1;
            if (end < other.end)
                return -1;
            if (end > other.end)
                return 1;
            return 0;
        }
    }
}
