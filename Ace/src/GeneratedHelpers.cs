/*
 * Reads a binary message blob and answers lookups against sorted tables stored inside it. It also
 * wraps individual stored fields. BinaryIndex keeps a private copy of the blob and finds each
 * table through an object index whose offset is in bytes 12 and 13. It then runs binary searches
 * over rows that are 3 bytes wide. RecordRange reads the header of the value table and sends
 * integer lookups to that search and 64-bit lookups to a list of ranges. FramedMessage rebuilds a
 * nested message by placing stored bytes between a fixed prefix and suffix, and BooleanField holds
 * one Boolean that it loads from and saves to a stream.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Ace;

/// <summary>
/// Exposes a stored byte field as a nested message; the field is read-only.
/// </summary>
internal sealed class FramedMessage : RecordAccessorBase
{
    /// <summary>
    /// Both arrays are filled once by the constructor and placed around every value that GetValue
    /// returns.
    /// </summary>
    private readonly Byte[] UtilitiesPrefix;
    private readonly Byte[] UtilitiesSuffix;

    internal FramedMessage(TableReader reader, BitRecord record, ByteStreamReader source)
        : base(reader, record)
    {
        // The prefix and the suffix come from two consecutive optional readers, so this order
        // matters; reading them the other way round would swap them.
        this.UtilitiesPrefix = source.ReadOptionalReader().ReadBytes();
        this.UtilitiesSuffix = source.ReadOptionalReader().ReadBytes();
    }

    internal override void WriteAttributes(AttributeMap attributes, ByteStreamReader reader)
    {
        attributes.WithKey(StringTable.sp(868783730));
        attributes.WithSubject(StringTable.sp(868782196));
    }

    /// <summary>
    /// Only the record's offset decides the status: -1 means the property is absent and gives
    /// Disabled. The index argument is not used.
    /// </summary>
    internal override PropertyStatus GetStatus(ByteStreamReader reader, Int32 index)
    {
        if (GetOffset(reader) != -1)
        {
            return PropertyStatus.Ok;
        }

        return PropertyStatus.Disabled;
    }

    /// <summary>
    /// A null returnType or IMessage is accepted and any other type throws. The value is copied
    /// between prefix and suffix, so a 2-byte prefix, a 5-byte value and a 1-byte suffix give an
    /// 8-byte buffer with the value at offset 2 and the suffix at offset 7. That buffer is then
    /// resolved against the context's driver.
    /// </summary>
    internal override Object GetValue(ByteStreamReader reader, Int32 index, Object returnType)
    {
        if (returnType != null && returnType != typeof(IMessage))
        {
            throw new ArgumentException(ExceptionMessages.GetText24(), StringTable.sp(868783716));
        }

        Byte[] value = ReadBytes(reader, index);

        Byte[] bo = new Byte[this.UtilitiesPrefix.Length + value.Length +
          this.UtilitiesSuffix.Length];

        Buffer.BlockCopy(this.UtilitiesPrefix, 0, bo, 0, this.UtilitiesPrefix.Length);
        Buffer.BlockCopy(value, 0,
          bo, this.UtilitiesPrefix.Length, value.Length);
        Buffer.BlockCopy(this.UtilitiesSuffix, 0, bo,
          this.UtilitiesPrefix.Length + value.Length, this.UtilitiesSuffix.Length);

        MessageFactory messageFactory = GetContext();
        return new BitRecord(messageFactory, ScanResult.FindValue(messageFactory.GetDriver(), bo), bo);
    }

    internal override void SetValue(ByteStreamReader reader, Int32 index, Object value)
    {
        throw new InvalidOperationException(ExceptionMessages.GetText20());
    }
}

/// <summary>
/// Immutable pair of an id and its attributes, reachable only through the explicit IPropertyInfo
/// members.
/// </summary>
internal sealed class PropertyDefinition : IPropertyInfo
{
    private readonly String propertyName;
    private readonly IAttributeCollection attributes;

    internal PropertyDefinition(String propertyName, IAttributeCollection attributes)
    {
        this.propertyName = propertyName;
        this.attributes = attributes;
    }

    String IPropertyInfo.Id
    {
        get { return this.propertyName; }
    }

    IAttributeCollection IPropertyInfo.Attributes
    {
        get { return this.attributes; }
    }
}

internal sealed class BooleanField : FieldValue
{
    private Boolean value;

    internal BooleanField(MessageFactory2 factory, Int32 index)
        : base(factory, index)
    {
    }

    internal override void Reset()
    {
        /* no-op */
    }

    internal override void Load(Stream stream)
    {
        this.value = ReadBool(stream);
    }

    internal override void Save(Stream stream)
    {
        WriteBool(stream, this.value);
    }

    /// <summary>
    /// True only for a byte size of 0, and HasValueAt below is true only for value 0 whatever the
    /// size.
    /// </summary>
    internal override Boolean HasField(Int32 byteSize)
    {
        return byteSize == 0;
    }

    internal override Boolean HasValueAt(Int32 byteSize, Int32 value)
    {
        return value == 0;
    }

    internal override Boolean MatchesValue(Int32 value, Object targetType)
    {
        return targetType == null || targetType == typeof(System.Boolean);
    }

    internal override Object GetValue(Int32 size, Int32 endian)
    {
        return this.value;
    }

    /// <summary>
    /// The unboxing cast throws for null or any non-Boolean value.
    /// </summary>
    internal override void SetValue(Int32 size, Int32 endian, Object value)
    {
        this.value = (Boolean)value;
    }

    /// <summary>
    /// Leaves the value untouched and answers from the requested type alone.
    /// </summary>
    internal override Boolean TryReadRef(Int32 size, Object type, ref Object value)
    {
        return type == null || type == typeof(Boolean);
    }

    /// <summary>
    /// True only when the value passed in is already a boxed Boolean.
    /// </summary>
    internal override Boolean TryFetch(Int32 size, ref Object value)
    {
        return value is Boolean;
    }

    internal override Int32 GetFieldType(Int32 index)
    {
        throw new InternalErrorException(12780806);
    }

    /// <summary>
    /// A key built from this field's descriptor counts as initialized only when the schema has a
    /// property with that key.
    /// </summary>
    internal override Boolean IsInitialized()
    {
        var key = new RecordKey(this.GetDescriptor());

        return this.GetSchema().HasProperty(key.GetKey());
    }

    internal override Boolean CheckInitialized(Int32 index, Int32 position)
    {
        return IsInitialized();
    }

    /// <summary>
    /// Bool gives 1 or 0 from the held value, CharacterString sizes the length read from the
    /// reader, and every other format throws.
    /// </summary>
    internal override Decimal ComputeSize(ColumnType format, ByteReader reader)
    {
        switch (format)
        {
            case ColumnType.Bool:
                return this.value ? 1m : 0m;
            case ColumnType.CharacterString:
                return ComputeFieldSize(reader.ReadLength(false));
            default:
                throw new InternalErrorException(12784386);
        }
    }
}

internal sealed partial class BinaryIndex : MessageDriverBase
{
    /// <summary>
    /// A clone taken in the constructor, so later changes to the caller's array do not reach the
    /// index.
    /// </summary>
    private readonly Byte[] messageBytes;
    /// <summary>
    /// Maps a row offset to a weak reference, so a compiled pattern can be collected and then
    /// rebuilt on demand.
    /// </summary>
    private readonly IDictionary<Int32, WeakReference> regularExpressions =
      new Dictionary<Int32, WeakReference>();

    private BinaryIndex(Byte[] messageBytes)
    {
        this.messageBytes = (Byte[])messageBytes.Clone();
    }

    /// <summary>
    /// The object index offset is big-endian, so bytes 0x01 and 0x20 give 288. The count stored
    /// there is bounded to 1..Int32.MaxValue. A table kind whose numeric value exceeds that count
    /// throws. Otherwise the entry for kind n sits at objectIndex + 3n and is followed to its
    /// sub-reader.
    /// </summary>
    private ByteReader GetAccessor(TableKind constant)
    {
        // Object Index is stored at 0x0C.
        int objectIndex = (this.messageBytes[12] << 8) + this.messageBytes[13];

        int count = decimal.ToInt32(
          new ByteReader(this.messageBytes, objectIndex)
          .ReadBounded(decimal.One, new decimal(Int32.MaxValue)));

        int position = (Int32)constant;

        if (count < position)
        {
            throw new InternalErrorException(12722703);
        }

        return new ByteReader(this.messageBytes,
          objectIndex + 3 * position).ReadSubReader();
    }


    /// <summary>
    /// Lazily yields ranges until a start of zero, so only the first range may begin at 0. A range
    /// whose start exceeds its end throws during MoveNext, not when the method is called.
    /// </summary>
    internal static IEnumerator<KeyValuePair<UInt64, UInt64>>
      EnumerateRanges(ByteReader bin)
    {
        UInt64 range0Start = decimal.ToUInt64(bin.ReadBounded(decimal.Zero,
          new decimal(UInt64.MaxValue)));

        while (true)
        {
            UInt64 range0End = decimal.ToUInt64(bin.ReadBounded(decimal.Zero,
              new decimal(UInt64.MaxValue)));

            if (range0Start > range0End)
            {
                throw new InternalErrorException(12723200);
            }

            yield return new KeyValuePair<UInt64, UInt64>(
              range0Start, range0End);

            range0Start = decimal.ToUInt64(bin.ReadBounded(decimal.Zero,
              new decimal(UInt64.MaxValue)));

            if (range0Start == 0)
            {
                yield break;
            }
        }
    }


    /// <summary>
    /// Gives the value's position within the concatenation of ascending ranges. With ranges [10,12]
    /// and [20,25], the value 21 first adds 3 for the first range and then 21-20, giving 4. The
    /// value 15 falls below 20 and gives -1, as does any value past the last range.
    /// </summary>
    internal static Int32 FindRangeOffset(ByteReader bin, UInt64 value)
    {
        Int32 offset = 0;

        IEnumerator<KeyValuePair<UInt64, UInt64>> ranges = BinaryIndex.EnumerateRanges(bin);

        if (!ranges.MoveNext())
        {
            throw new InternalErrorException(12723977);
        }

        do
        {
            UInt64 range0Start = ranges.Current.Key;
            UInt64 range0End = ranges.Current.Value;

            if (value < range0Start)
            {
                return -1;
            }
            else if (value <= range0End)
            {
                UInt64 i = value - range0Start;
                offset += (Int32)i;

                return offset;
            }
            else
            {
                UInt64 range0Size = range0End - range0Start + 1;
                offset += (Int32)range0Size;
            }
        } while (ranges.MoveNext());

        return -1;
    }



    /// <summary>
    /// Null and empty strings map to the reserved results 0 and 1 without touching the table. Any
    /// other string is encoded as UTF-8 and searched among the rows that follow the count. A hit
    /// returns the number stored in the matching row, and an empty table or a miss returns -1.
    /// </summary>
    internal Int32 FindString(String value)
    {
        if (value == null)
        {
            return 0;
        }
        else if (value.Length == 0)
        {
            return 1;
        }

        ByteReader bin =
          GetAccessor(TableKind.Strings);

        Int32 count = bin.ReadInt32();

        if (count == 0)
        {
            return -1;
        }

        Byte[] valueArray = System.Text.Encoding.UTF8.GetBytes(value);

        Int32 index = BinarySearch<Byte[]>(bin.GetPosition(), count,
          3, valueArray, new RecordComparer<Byte[]>(CompareBinaryData));

        return index < 0 ? -1 :
          bin.SkipElements(3, index).ReadLength(false);
    }



    internal ByteReader GetRow(Int32 offset)
    {
        return new ByteReader(this.messageBytes, offset);
    }


    /// <summary>
    /// The lock guards the dictionary and also serializes compilation. An entry is created once per
    /// index, and the pattern is rebuilt whenever its weak target is null.
    /// </summary>
    internal Regex GetRegex(Int32 index)
    {
        lock (regularExpressions)
        {
            WeakReference reference = null;

            if (!regularExpressions.TryGetValue(index, out reference))
            {
                reference = new WeakReference(null);
                regularExpressions.Add(index, reference);
            }

            Regex regularExpression = reference.Target as Regex;

            if (regularExpression == null)
            {
                regularExpression = this.CreateRegularExpression(index);
                reference.Target = regularExpression;
            }

            return regularExpression;
        }
    }


    /// <summary>
    /// A count of zero or less gives -1 without searching. A match returns the number stored in the
    /// found row.
    /// </summary>
    internal Int32 SearchRecords<T>(Int32 dataIndex, Int32 count, T id,
                                   RecordComparer<T> conv)
    {
        if (count <= 0)
        {
            return -1;
        }

        Int32 index = BinarySearch(dataIndex, count,
          3, id, conv);

        return index < 0 ? -1 : GetRow(dataIndex).SkipElements(3, index).ReadLength(false);
    }


    /// <summary>
    /// The sign of comparing a row with the id: negative means the row sorts before the id, so the
    /// search moves right.
    /// </summary>
    internal delegate Int32 RecordComparer<T>(ByteReader v, T o);


    /// <summary>
    /// Rows of width column0 start at dataIndex and must be sorted for the comparer. For count 5
    /// the first probe is row 2, then row 3 if that row was smaller than the id. It returns the row
    /// index or -1.
    /// </summary>
    internal Int32 BinarySearch<T>(Int32 dataIndex, Int32 count,
      Int32 column0, T id, RecordComparer<T> conv)
    {
        ByteReader table = GetRow(dataIndex);
        Int32 min = 0;
        Int32 max = count - 1;

        while (min <= max)
        {
            Int32 i = (min + max) / 2;

            ByteReader accessor = table.SkipElements(column0, i);

            Int32 compare = conv(accessor, id);

            if (compare < 0)
            {
                min = i + 1;
            }
            else if (compare > 0)
            {
                max = i - 1;
            }
            else
            {
                return i;
            }
        }

        return -1;
    }


    /// <summary>
    /// Returns the position of the table's sub-reader rather than a value read from it. RecordRange
    /// passes that position to GetRow as an offset.
    /// </summary>
    internal Int32 GetNameCount()
    {
        return this.GetAccessor(TableKind.NameCount)
          .GetPosition();
    }


    internal Int32 GetValueCount()
    {
        return this.GetAccessor(TableKind.ValueCount)
          .GetPosition();
    }


    /// <summary>
    /// Big-endian 32-bit value from bytes 4 to 7, so 00 00 01 02 gives 258. A first byte of 0x80 or
    /// more yields a negative number.
    /// </summary>
    protected override Int32 GetProtocolType()
    {
        return (messageBytes[4] << 24) +
          (messageBytes[5] << 16) +
          (messageBytes[6] << 8) +
          messageBytes[7];
    }

    protected override IAttributeCollection CreateAttributes()
    {
        ByteReader bin = this.GetAccessor(TableKind.Name);

        // The revision is read before the name, because both come from the same reader in
        // sequence.
        uint revision = decimal.ToUInt32(bin.ReadBounded(decimal.Zero,
          new decimal(UInt64.MaxValue)));

        String messageName = bin.ReadString();
        return new AttributeMap()
          .WithFlags(messageName)
          .WithData(revision.ToString(StringTable.sp(868783073), CultureInfo.InvariantCulture))
          .WithIndex(1006);
    }
    protected override IMessageInfoCollection CreateMessages()
    {
        return new MessageInfoCollection2(this);
    }
    protected override IPropertyInfoCollection CreateProperties()
    {
        return new PropertyInfoCollection(this);
    }
    protected override IMessageFactory CreateMessageFactory()
    {
        return new MessageFactory2(this);
    }

    /// <summary>
    /// Follows the row to the bytes it references and compares them with the encoded id.
    /// </summary>
    private static Int32 CompareBinaryData(ByteReader bin, Byte[] id)
    {
        return bin.ReadSubReader().Compare(id);
    }

    /// <summary>
    /// Singleline lets the dot match newlines. An invalid pattern's ArgumentException is wrapped as
    /// the inner exception of an internal error.
    /// </summary>
    private Regex CreateRegularExpression(Int32 index)
    {
        String expression = GetRow(index).ReadString();

        if (expression == null)
        {
            throw new InternalErrorException(12784396);
        }

        try
        {
            return new Regex(expression, RegexOptions.Singleline |
              RegexOptions.CultureInvariant);
        }
        catch (ArgumentException exception)
        {
            throw new InternalErrorException(12784397, exception);
        }
    }
}

/// <summary>
/// Holds a single key read with ReadLength(true). Populate does nothing and GetIndex returns 0.
/// </summary>
internal struct RecordKey : IFieldAccessor
{
    private readonly Int32 total;

    internal RecordKey(ByteReader bin)
    {
        this.total = bin.ReadLength(true);
    }

    internal Int32 GetKey()
    {
        return this.total;
    }

    public void Populate(BinaryIndex context, AttributeMap attributes)
    {
        // Do nothing.
    }

    public String GetName(BinaryIndex context)
    {
        return StringTable.sp(868782217);
    }

    public Int32 GetIndex(BinaryIndex context)
    {
        return 0;
    }
}

/// <summary>
/// Parsed header of the value table. A zero count leaves every field at 0, and a zero rangePosition
/// leaves size at 0, so callers test those two fields before using the rest.
/// </summary>
internal struct RecordRange
{
    private readonly Int32 count;
    private readonly Int32 position;
    private readonly Int32 rangePosition;
    private readonly Int32 size;

    private RecordRange(BinaryIndex context)
    {
        ByteReader bin = context.GetRow(context.GetValueCount());

        this.count = bin.ReadInt32();

        if (this.count == 0)
        {
            this.position = 0;
            this.rangePosition = 0;
            this.size = 0;
            return;
        }

        this.position = bin.ReadLength(false);
        this.rangePosition = bin.ReadLength(true);

        if (this.rangePosition == 0)
        {
            this.size = 0;
            return;
        }

        this.size = bin.ReadLength(false);
    }

    /// <summary>
    /// Reparses the header on every call and searches the rows by each row's end index.
    /// </summary>
    internal static Int32 FindInt(BinaryIndex context, Int32 id)
    {
        RecordRange range = new RecordRange(context);

        if (range.count == 0)
        {
            return -1;
        }

        Int32 index = context.BinarySearch<Int32>(range.position, range.count,
          3, id, new BinaryIndex.RecordComparer<Int32>(CompareEndIndex));

        return index < 0 ? -1 :
          context.GetRow(range.position).SkipElements(3, index).ReadLength(false);
    }

    /// <summary>
    /// The offset found in the range list picks a row in the table at size. A missing range list or
    /// an uncovered value gives -1.
    /// </summary>
    internal static Int32 FindLong(BinaryIndex context, UInt64 value)
    {
        RecordRange range = new RecordRange(context);

        if (range.rangePosition == 0)
        {
            return -1;
        }

        Int32 index = BinaryIndex.FindRangeOffset(context.GetRow(range.rangePosition), value);

        return index < 0 ? -1 :
          context.GetRow(range.size).SkipElements(3, index).ReadLength(false);
    }

    /// <summary>
    /// Yields each row's sub-reader in table order, lazily, and nothing for an empty table.
    /// </summary>
    internal static IEnumerator<ByteReader> EnumerateRecords(BinaryIndex context)
    {
        RecordRange range = new RecordRange(context);

        if (range.count <= 0)
        {
            yield break;
        }

        ByteReader bin = context.GetRow(range.position);

        for (Int32 i = 0; i < range.count; i++)
        {
            yield return bin.SkipElements(3, i).ReadSubReader();
        }
    }

    /// <summary>
    /// Rows must be sorted by the end index taken from each row's header.
    /// </summary>
    private static Int32 CompareEndIndex(ByteReader bin, Int32 id)
    {
        HeaderInfo header = new HeaderInfo(bin.ReadSubReader());

        return header.GetEndIndex().CompareTo(id);
    }
}
