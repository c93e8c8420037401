/*
 * Reads structures out of a single byte array. Fixed big-endian header slots hold the offsets of
 * the string table, method table, field table and revision record, and ReadRecord wraps any offset
 * in a new ByteStreamReader. Sorted tables are searched by binary search, with 0 returned as not
 * found. Decoded type entries, headers and regexes are cached per offset through weak references,
 * so they are rebuilt after collection. CreateAccessor picks the accessor class for a field
 * definition from its leading kind code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using InternalErrorException = Ace.InternalErrorException;

sealed partial class TableReader : MessageDriverBase
{
    readonly byte[] data;
    /// <summary>
    /// Its sign chooses where the protocol type is read: byte 12 when negative, byte 4 otherwise.
    /// </summary>
    readonly int formatCode;

    /// <summary>
    /// Each cache is locked on its own dictionary. Values are held through WeakReference so the
    /// collector can reclaim them; a dead entry is rebuilt and stored back into the same
    /// WeakReference, not re-added.
    /// </summary>
    private Dictionary<int, WeakReference> typeEntryCache = new Dictionary<int, WeakReference>();
    private Dictionary<int, WeakReference> headerCache = new Dictionary<int, WeakReference>();
    private Dictionary<int, WeakReference> regexCache = new Dictionary<int, WeakReference>();

    TableReader(byte[] bytes, int format)
    {
        data = bytes;
        formatCode = format;
    }

    internal int ReadRootCount()
    {
        // The root count is a 3-byte big-endian value at byte 28.
        return (int)ReadBigEndian(data, 28, 3);
    }

    internal ByteStreamReader ReadRecord(int offset)
    {
        return new ByteStreamReader(data, offset);
    }

    internal TableHeader GetTypeEntry(int offset)
    {
        var sync = typeEntryCache;
        lock (sync)
        {
            WeakReference reference = null;
            TableHeader result = null;

            if (!typeEntryCache.TryGetValue(offset, out reference))
            {
                result = new TableHeader(ReadRecord(offset));
                typeEntryCache.Add(offset, new WeakReference(result));
            }
            else
            {
                result = reference.Target as TableHeader;
                if (result == null)
                {
                    result = new TableHeader(ReadRecord(offset));
                    reference.Target = result;
                }
            }

            return result;
        }
    }

    internal TableHeader2 GetHeaderCached(int offset)
    {
        var sync = headerCache;
        lock (sync)
        {
            WeakReference reference = null;
            TableHeader2 result = null;

            if (!headerCache.TryGetValue(offset, out reference))
            {
                result = new TableHeader2(ReadRecord(offset));
                headerCache.Add(offset, new WeakReference(result));
            }
            else
            {
                result = reference.Target as TableHeader2;
                if (result == null)
                {
                    result = new TableHeader2(ReadRecord(offset));
                    reference.Target = result;
                }
            }

            return result;
        }
    }

    internal Regex GetRegexCached(int offset)
    {
        var sync = regexCache;
        lock (sync)
        {
            WeakReference reference = null;
            Regex result = null;

            if (!regexCache.TryGetValue(offset, out reference))
            {
                result = CreateRegex(offset);
                regexCache.Add(offset, new WeakReference(result));
            }
            else
            {
                result = reference.Target as Regex;
                if (result == null)
                {
                    result = CreateRegex(offset);
                    reference.Target = result;
                }
            }

            return result;
        }
    }

    internal int FindStringIndex(string name)
    {
        // The string table offset sits in bytes 19..21. The table is a count followed by 3-byte
        // slots, each reached through ReadOptionalReader. Slots must be sorted in CompareWith's
        // order, and the entry's position is returned as its string index.
        var table = ReadRecord((int)ReadBigEndian(data, 19, 3));
        var count = table.ReadInt32();
        var start = table.GetPosition();

        for (int low = 0, high = count - 1; low <= high; )
        {
            var mid = (low + high) >> 1;
            var entry = ReadRecord(start + mid * 3).ReadOptionalReader();
            var position = entry.GetPosition();
            var comparison = entry.CompareWith(name);
            if (comparison < 0)
            {
                low = mid + 1;
                continue;
            }
            if (comparison > 0)
            {
                high = mid - 1;
                continue;
            }
            return position;
        }

        return 0;
    }

    internal int FindIndexByOffset(int offset)
    {
        var table = GetMethodTable();
        var count = table.ReadInt32();
        var start = table.GetPosition();

        for (int low = 0, high = count - 1; low <= high; )
        {
            var mid = (low + high) >> 1;
            var entry = ReadRecord(start + mid * 3).ReadOptionalReader();
            var position = entry.GetPosition();
            // Entries are ordered by their first Int32, which is compared with the requested
            // offset.
            var comparison = entry.ReadInt32() - offset;
            if (comparison < 0)
            {
                low = mid + 1;
                continue;
            }
            if (comparison > 0)
            {
                high = mid - 1;
                continue;
            }
            return position;
        }

        return 0;
    }

    internal ByteStreamReader GetFieldTable()
    {
        return ReadRecord((int)ReadBigEndian(data, 25, 3));
    }

    internal ByteStreamReader GetMethodTable()
    {
        return ReadRecord((int)ReadBigEndian(data, 22, 3));
    }

    internal int LookupByKey(int offset, int key)
    {
        // The table is a count followed by entries 6 bytes apart. Each entry holds a key, then the
        // value returned on a match. An empty table or a missing key returns 0.
        var table = ReadRecord(offset);
        var count = table.ReadInt32();

        if (count > 0)
        {
            int low, high;
            var start = table.GetPosition();

            for (low = 0, high = count - 1; low <= high; )
            {
                var target = (low + high) >> 1;
                table = ReadRecord(target * 6 + start);
                var cmp = key - table.ReadInt32();
                if (cmp < 0)
                    high = target - 1;
                else if (cmp > 0)
                    low = target + 1;
                else
                    return table.ReadInt32();
            }
        }

        return 0;
    }

    /// <summary>
    /// Count and start come from the caller, for example from a name table header. Here each entry
    /// holds the result first, then a reference to its Int64 key, and the difference is kept as
    /// long so large keys compare correctly.
    /// </summary>
    internal int LookupLongKey(int count, int start, long key)
    {
        for (int low = 0, high = count - 1; low <= high; )
        {
            int target = (low + high) >> 1;
            var value = ReadRecord(target * 6 + start);
            var result = value.ReadInt32();
            var cmp = key - value.ReadOptionalReader().ReadInt64();
            if (cmp < 0)
                high = target - 1;
            else if (cmp > 0)
                low = target + 1;
            else
                return result;
        }

        return 0;
    }

    /// <summary>
    /// Same layout as LookupByKey, but with the count and start supplied by the caller instead of
    /// being read from a table header.
    /// </summary>
    internal int LookupIntKey(int count, int start, int key)
    {
        for (int low = 0, high = count - 1; low <= high; )
        {
            int target = (low + high) >> 1;
            var value = ReadRecord(target * 6 + start);
            var cmp = key - value.ReadInt32();
            if (cmp < 0)
                high = target - 1;
            else if (cmp > 0)
                low = target + 1;
            else
                return value.ReadInt32();
        }

        return 0;
    }

    internal RecordAccessorBase CreateAccessor(int offset, BitRecord record)
    {
        ByteStreamReader definition = ReadRecord(offset);
        // The definition's first Int32 selects the class. Each constructor then reads its own
        // parameters from the same stream, which is already past the code. Ranged and SignedRanged
        // share one class and differ only by the flag, and an unknown code throws.
        switch ((FieldKind2)definition.ReadInt32())
        {
            case FieldKind2.Range:
                return new RangeProperty(this, record, definition);

            case FieldKind2.PackedInteger:
                return new PackedIntegerField(this, record, definition);

            case FieldKind2.Boolean:
                return new BooleanField2(this, record, definition);

            case FieldKind2.NibbleString:
                return new NibbleStringCodec(this, record, definition);

            case FieldKind2.TrimmedBytes:
                return new TrimmedBytesProperty(this, record, definition);

            case FieldKind2.Enumeration:
                return new EnumField(this, record, definition);

            case FieldKind2.IPv4:
                return new IPv4Property(this, record, definition);

            case FieldKind2.Framed:
                return new FramedMessage(this, record, definition);

            case FieldKind2.Ranged:
                return new RangedProperty(this, record, definition, false);

            case FieldKind2.BoundedBytes:
                return new BoundedBytesProperty(this, record, definition);

            case FieldKind2.Scalar:
                return new ScalarCodec(this, record, definition);

            case FieldKind2.Binary:
                return new BinaryCodec(this, record, definition);

            case FieldKind2.SignedRanged:
                return new RangedProperty(this, record, definition, true);

            case FieldKind2.DateTime:
                return new DateTimeCodec(this, record, definition);

            case FieldKind2.Reference:
                return new ReferenceField(this, record, definition);

            case FieldKind2.Bytes:
                return new BytesProperty(this, record, definition);

            case FieldKind2.Decimal:
                return new DecimalProperty(this, record, definition);

            case FieldKind2.Text:
                return new TextProperty(this, record, definition);

            default:
                throw new InternalErrorException(9569795);
        }
    }

    protected override int GetProtocolType()
    {
        int offset = formatCode < 0 ? 12 : 4;
        // Combines four bytes, most significant first, into the protocol type.
        return (data[offset] << 24) + (data[offset + 1] << 16) + (data[offset + 2] << 8) + data[offset + 3];
    }

    protected override Ace.IAttributeCollection CreateAttributes()
    {
        // The revision record offset sits in bytes 16..18. The timestamp is formatted with the
        // invariant culture, so the label does not depend on the machine's locale.
        var revision = new RevisionRecord(ReadRecord((int)ReadBigEndian(data, 16, 3)));
        return new AttributeMap().WithLabel(revision.firstRevision.ToString()).WithFlags(revision.secondRevision.ToString()).WithData(revision.timestamp.ToString(StringTable.sp(868783073), CultureInfo.InvariantCulture)).WithIndex(ReadRootCount());
    }

    protected override Ace.IMessageInfoCollection CreateMessages()
    {
        return new MessageInfoCollection(this);
    }

    protected override Ace.IPropertyInfoCollection CreateProperties()
    {
        // Looks up offset 0 in the method table. On a hit, the type entry's list reference is
        // used; otherwise 0 is passed.
        int entry = FindIndexByOffset(0);
        return new MessagePropertyCollection(this, entry > 0 ? GetTypeEntry(entry).EntryListRef : 0);
    }

    protected override Ace.IMessageFactory CreateMessageFactory()
    {
        return new MessageFactory(this);
    }

    static long ReadBigEndian(byte[] bytes, int offset, int length)
    {
        long result = 0;
        // Each byte shifts the result left by 8. For example, bytes 01 02 03 give 0x010203, which
        // is 66051.
        while (length-- > 0)
            result = (result << 8) | bytes[offset++];
        return result;
    }

    private Regex CreateRegex(int offset)
    {
        try
        {
            // Offset 1 is a sentinel for a built-in pattern rather than a record. Any failure
            // while building the regex is rethrown as InternalErrorException.
            return new Regex(offset == 1 ? StringTable.sp(868782617) : ReadRecord(offset).ReadAsciiString(), RegexOptions.CultureInvariant | RegexOptions.Singleline);
        }
        catch (Exception)
        {
            throw new InternalErrorException(10749952);
        }
    }
}
