using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Ace;

internal sealed class UlongValue : FieldValue
{
    private ulong value;

    internal UlongValue(MessageFactory2 factory, int index) : base(factory, index)
    {
    }

    internal override void Reset()
    {
    }

    internal override void Load(Stream stream)
    {
        value = decimal.ToUInt64(FieldValue.ReadVarDecimal(stream, 0m, ulong.MaxValue));
    }

    internal override void Save(Stream stream)
    {
        FieldValue.WriteVarDecimal(stream, value);
    }

    internal override bool HasField(int fieldIndex)
    {
        return fieldIndex == 0;
    }

    internal override bool HasValueAt(int fieldIndex, int position)
    {
        return position == 0;
    }

    internal override bool MatchesValue(int fieldIndex, object type)
    {
        return type == null || type == typeof(ulong) || type == typeof(string) || type == typeof(long) ||
               type == typeof(int)
               || type == typeof(short) || type == typeof(sbyte) || type == typeof(uint) || type == typeof(ushort) ||
               type == typeof(byte);
    }

    internal override object GetValue(int fieldIndex, int position)
    {
        return value;
    }

    internal override void SetValue(int fieldIndex, int position, object newValue)
    {
        ulong value = (ulong)newValue;

        MultiPartKey key = new MultiPartKey(GetDescriptor());

        if (key.FindIndexByValue(GetSchema().GetDriver(), value) < 0)
        {
            throw new ArgumentException(ExceptionMessages.GetText25(), StringTable.Get(868784734));
        }

        this.value = value;
    }

    internal override bool TryReadRef(int fieldIndex, object type, ref object result)
    {
        BinaryIndex driver;
        ulong value = (ulong)result;

        if (type == null || type == typeof(ulong))
        {
            return true;
        }

        int index;
        object converted;

        if (type == typeof(string))
        {
            driver = GetSchema().GetDriver();

            MultiPartKey key = new MultiPartKey(GetDescriptor());

            index = key.FindIndexByValue(driver, value);

            if (index < 0)
            {
                return false;
            }

            FieldKey fieldKey = new FieldKey(driver.GetRow(index));

            result = driver.GetRow(fieldKey.GetWireType()).ReadString();
            return true;
        }

        converted = NumericConverter.ConvertUnsigned(value, type);

        if (converted != null)
        {
            result = converted;
            return true;
        }

        return false;
    }

    internal override bool TryFetch(int fieldIndex, ref object input)
    {
        string text = input as string;

        if (text != null)
        {
            BinaryIndex driver = GetSchema().GetDriver();

            MultiPartKey key = new MultiPartKey(GetDescriptor());

            ulong rawValue;

            if (!key.TryGetValue(driver, driver.FindString(text), out rawValue))
            {
                return false;
            }

            input = rawValue;

            return true;
        }

        return NumericConverter.TryNormalizeUnsigned(ref input);
    }

    internal override int GetFieldType(int fieldIndex)
    {
        throw new InternalErrorException(12780807);
    }

    internal override bool IsInitialized()
    {
        MultiPartKey key = new MultiPartKey(GetDescriptor());
        MessageFactory2 factory = GetSchema();

        BinaryIndex driver = factory.GetDriver();

        int index = key.FindIndexByValue(driver, value);

        if (index < 0)
        {
            return false;
        }

        FieldKey fieldKey = new FieldKey(driver.GetRow(index));

        return factory.HasProperty(fieldKey.GetOffset());
    }

    internal override bool CheckInitialized(int fieldIndex, int position)
    {
        return IsInitialized();
    }

    internal override decimal ComputeSize(ColumnType type, ByteReader reader)
    {
        switch (type)
        {
            case ColumnType.SignedInt64:
                return (long)value;
            case ColumnType.BitArray:
                return ComputeFieldSize(reader.ReadLength(false));
            default:
                throw new InternalErrorException(12784387);
        }
    }
}

internal sealed class ProtocolMessage : IMessage
{
    private readonly MessageFactory2 factory;

    private readonly int messageIndex;

    private readonly FieldValue content;

    internal ProtocolMessage(MessageFactory2 factory, int messageIndex)
    {
        this.factory = factory;
        this.messageIndex = messageIndex;

        HeaderInfo header = new HeaderInfo(factory.GetDriver().GetRow(messageIndex));
        int start = header.GetStartIndex();

        content = start != 0 ? FieldValue.Create(factory, header.GetStartIndex()) : null;
    }

    internal ProtocolMessage(MessageFactory2 factory, byte[] data)
    {
        this.factory = factory;

        BinaryIndex driver = this.factory.GetDriver();

        if (data.Length == 0)
        {
            throw new InternalErrorException(12723201);
        }

        using (MemoryStream stream = new MemoryStream(data))
        {
            ulong code = FieldValue.ReadVarUInt64(stream);

            messageIndex = RecordRange.FindLong(driver, code);

            if (messageIndex < 0)
            {
                throw new ArgumentException(ExceptionMessages.GetText27());
            }

            HeaderInfo header = new HeaderInfo(factory.GetDriver().GetRow(messageIndex));

            if (header.GetStartIndex() != 0)
            {
                content = FieldValue.CreateFrom(factory, header.GetStartIndex(), stream);
            }

            if (stream.Position < stream.Length)
            {
                throw new InternalErrorException(12723981);
            }
        }
    }

    private ProtocolMessage(MessageFactory2 factory, int messageIndex, FieldValue content)
    {
        this.factory = factory;
        this.messageIndex = messageIndex;
        this.content = content;
    }

    IMessageFactory IMessage.Factory
    {
        get { return factory; }
    }

    int IMessage.Count
    {
        get { return 0; }
        set
        {
            if (value != 0)
            {
                throw new ArgumentException(ExceptionMessages.GetText24());
            }
        }
    }

    IMessageInfo IMessage.Info
    {
        get { return new MessageInfoAdapter(factory.GetDriver(), messageIndex); }
    }

    bool IMessage.Valid
    {
        get
        {
            HeaderInfo header = new HeaderInfo(factory.GetDriver().GetRow(messageIndex));
            return factory.HasProperty(header.GetStride()) && (content == null || content.CheckInitialized(0, 0));
        }
    }

    internal MessageFactory2 GetDriver()
    {
        return factory;
    }

    internal bool HasContent()
    {
        HeaderInfo header = new HeaderInfo(factory.GetDriver().GetRow(messageIndex));
        return header.GetTable().HasFlags();
    }

    object IMessage.GetProperty(string name, int position, object type)
    {
        int fieldIndex = factory.GetDriver().FindString(name);

        if (fieldIndex == 0)
        {
            throw new ArgumentNullException(StringTable.Get(868784785), ExceptionMessages.GetText09());
        }

        if (content == null)
        {
            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), name));
        }

        if (!content.HasField(fieldIndex))
        {
            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), name));
        }

        if (!content.HasValueAt(fieldIndex, position))
        {
            throw new IndexOutOfRangeException(string.Format(ExceptionMessages.GetText19(), name, position));
        }

        if (!content.MatchesValue(fieldIndex, type))
        {
            throw new NotSupportedException(ExceptionMessages.GetText24());
        }

        BinaryIndex driver;
        object value = content.GetValue(fieldIndex, position);
        FieldValue nested = value as FieldValue;

        if (nested != null)
        {
            int nestedIndex;
            int columnIndex = content.GetFieldType(fieldIndex);
            driver = factory.GetDriver();

            ColumnDescriptor column = new ColumnDescriptor(driver.GetRow(columnIndex));

            if (column.Kind() == FieldKind.Alias)
            {
                IntPairValue alias = new IntPairValue(driver.GetRow(column.DataOffset()));
                column = new ColumnDescriptor(driver.GetRow(alias.Count()));
            }

            if (column.DataLength() == 0)
            {
                throw new InternalErrorException(12780802);
            }

            nestedIndex = RecordRange.FindLong(driver, column.DataLength());

            if (nestedIndex <= 0)
            {
                throw new InternalErrorException(12780803);
            }

            return new ProtocolMessage(factory, nestedIndex, nested);
        }

        if (value != null)
        {
            if (!content.TryReadRef(fieldIndex, type, ref value))
            {
                throw new InvalidCastException(ExceptionMessages.GetText25());
            }
        }

        return value;
    }

    void IMessage.SetProperty(string name, int position, object value)
    {
        int fieldIndex = factory.GetDriver().FindString(name);

        if (fieldIndex == 0)
        {
            throw new ArgumentNullException(StringTable.Get(868784785), ExceptionMessages.GetText09());
        }

        if (content == null)
        {
            throw new ArgumentException(string.Format(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), name), name));
        }

        if (!content.HasField(fieldIndex))
        {
            throw new ArgumentException(string.Format(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), name), name));
        }

        if (!content.HasValueAt(fieldIndex, position))
        {
            throw new IndexOutOfRangeException(string.Format(ExceptionMessages.GetText19(), name, position));
        }

        ProtocolMessage other = value as ProtocolMessage;

        if (other != null)
        {
            if (other.HasContent())
            {
                throw new ArgumentException(ExceptionMessages.GetText21(), StringTable.Get(868784776));
            }

            value = other.content;

            if (value == null)
            {
                throw new InternalErrorException(12724480);
            }

            if (!content.MatchesValue(fieldIndex, value))
            {
                throw new ArgumentException(ExceptionMessages.GetText24(), StringTable.Get(868784829));
            }
        }
        else if (!content.TryFetch(fieldIndex, ref value))
        {
            throw new ArgumentException(ExceptionMessages.GetText24(), StringTable.Get(868784818));
        }

        content.SetValue(fieldIndex, position, value);
    }

    PropertyStatus IMessage.GetPropertyStatus(string name, int position)
    {
        int fieldIndex = factory.GetDriver().FindString(name);

        if (fieldIndex == 0)
        {
            throw new ArgumentNullException(StringTable.Get(868784785), ExceptionMessages.GetText09());
        }

        if (content == null)
        {
            throw new ArgumentException(string.Format(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), name), name));
        }

        if (!content.HasField(fieldIndex))
        {
            throw new ArgumentException(string.Format(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), name), name));
        }

        if (!content.HasValueAt(fieldIndex, position))
        {
            throw new IndexOutOfRangeException(string.Format(ExceptionMessages.GetText19(), name, position));
        }

        if (!content.CheckInitialized(fieldIndex, position))
        {
            return PropertyStatus.Invalid;
        }

        return PropertyStatus.Ok;
    }

    internal byte[] ToBytes()
    {
        HeaderInfo header = new HeaderInfo(factory.GetDriver().GetRow(messageIndex));

        if (header.GetChecksum() == 0)
        {
            return null;
        }

        if (content != null && !content.IsInitialized())
        {
            return null;
        }

        using (MemoryStream stream = new MemoryStream())
        {
            FieldValue.WriteVarUInt64(stream, header.GetChecksum());

            if (content != null)
            {
                content.Save(stream);
            }

            return stream.ToArray();
        }
    }
}

internal struct LookupTable
{
    private readonly int nameIndex;

    private readonly int count;

    private readonly int valueOffset;

    private readonly int keyOffset;

    internal LookupTable(ByteReader reader)
    {
        this.nameIndex = reader.ReadLength(false);
        this.count = decimal.ToInt32(reader.ReadBounded(decimal.One,
            int.MaxValue));
        this.valueOffset = reader.ReadLength(false);
        this.keyOffset = reader.ReadLength(false);
    }

    internal int GetNameIndex()
    {
        return nameIndex;
    }

    internal static int FindEntryIndex(BinaryIndex index, int name)
    {
        ByteReader reader = index.GetRow(index.GetNameCount());

        while (!reader.IsNull())
        {
            ByteReader entry = reader.ReadSubReader();
            int position = entry.GetPosition();
            LookupTable table = new LookupTable(entry);

            if (table.GetNameIndex() == name)
            {
                return position;
            }
        }

        return -1;
    }

    internal static IEnumerator<LookupTable> EnumerateEntries(BinaryIndex index)
    {
        ByteReader reader = index.GetRow(index.GetNameCount());

        while (!reader.IsNull())
        {
            ByteReader entry = reader.ReadSubReader();
            yield return new LookupTable(entry);
        }
    }

    internal ulong ReadKeyValue(BinaryIndex index)
    {
        ByteReader reader = index.GetRow(valueOffset);
        ValueSpec spec = new ValueSpec(reader.SkipElements(3,
            count - 1).ReadSubReader());

        return spec.GetRawValue();
    }

    internal int SearchByIntKey(BinaryIndex index, int key)
    {
        return index.SearchRecords<int>(keyOffset, count, key,
            new BinaryIndex.RecordComparer<int>(CompareKey));
    }

    internal int SearchByUlongKey(BinaryIndex index, ulong key)
    {
        return index.SearchRecords<ulong>(valueOffset, count, key,
            new BinaryIndex.RecordComparer<ulong>(CompareKey));
    }

    internal IPropertyInfo CreatePropertyInfo(BinaryIndex index)
    {
        string name = index.GetRow(nameIndex).ReadString();

        AttributeMap attrs = new AttributeMap()
            .WithKey(StringTable.Get(868783943))
            .WithKind(StringTable.Get(868782475))
            .WithOwner(BuildTypeName(index));

        return new PropertyDefinition(name, attrs);
    }

    private static int CompareKey(ByteReader reader, int key)
    {
        ValueSpec spec = new ValueSpec(reader.ReadSubReader());
        return spec.GetTypeCode().CompareTo(key);
    }

    private static int CompareKey(ByteReader reader, ulong key)
    {
        ValueSpec spec = new ValueSpec(reader.ReadSubReader());
        return spec.GetRawValue().CompareTo(key);
    }

    private string BuildTypeName(BinaryIndex index)
    {
        int i;
        StringBuilder builder;

        ByteReader reader = index.GetRow(valueOffset);

        builder = new StringBuilder();

        for (i = 0; i < count; i++)
        {
            if (i > 0)
            {
                builder.Append(StringTable.Get(868784584));
            }

            ulong bits;
            string name;

            ValueSpec spec = new ValueSpec(reader.SkipElements(3, i)
                .ReadSubReader());

            bits = spec.GetRawValue();
            name = index.GetRow(spec.GetTypeCode()).ReadString();

            builder.AppendFormat(StringTable.Get(868784639), name, bits);
        }

        return builder.ToString();
    }
}

internal struct KeyIndex : IFieldAccessor
{
    private readonly int count;

    private readonly int ulongKeyOffset;

    private readonly int intKeyOffset;

    private readonly int version;

    internal KeyIndex(ByteReader reader)
    {
        this.count = reader.ReadInt32();

        if (count == 0)
        {
            ulongKeyOffset = 0;
            intKeyOffset = 0;
            version = 0;
            return;
        }

        ulongKeyOffset = reader.ReadLength(false);
        intKeyOffset = reader.ReadLength(false);
        version = reader.ReadLength(true);
    }

    internal int GetVersion()
    {
        return version;
    }

    public void Populate(BinaryIndex index, AttributeMap attrs)
    {
    }

    public string GetName(BinaryIndex index)
    {
        return StringTable.Get(868784180);
    }

    public int GetIndex(BinaryIndex index)
    {
        return 0;
    }

    internal int FindIntKey(BinaryIndex index, int key)
    {
        return index.SearchRecords<int>(intKeyOffset, count, key,
            new BinaryIndex.RecordComparer<int>(CompareKey));
    }

    internal int FindUlongKey(BinaryIndex index, ulong key)
    {
        return index.SearchRecords<ulong>(ulongKeyOffset, count, key,
            new BinaryIndex.RecordComparer<ulong>(CompareKey));
    }

    internal IEnumerator<PropertyLink> EnumerateItems(BinaryIndex index)
    {
        ByteReader reader = index.GetRow(intKeyOffset);

        for (int i = 0; i < count; i++)
        {
            yield return new PropertyLink(reader.SkipElements(3, i).ReadSubReader());
        }
    }

    private static int CompareKey(ByteReader reader, int key)
    {
        PropertyLink link = new PropertyLink(reader.ReadSubReader());
        return link.GetNameIndex().CompareTo(key);
    }

    private static int CompareKey(ByteReader reader, ulong key)
    {
        PropertyLink link = new PropertyLink(reader.ReadSubReader());
        return link.GetRawCode().CompareTo(key);
    }
}

internal abstract class MessageDriverBase : IMessageDriver
{
    protected abstract int GetProtocolType();

    protected abstract IAttributeCollection CreateAttributes();

    protected abstract IMessageInfoCollection CreateMessages();

    protected abstract IPropertyInfoCollection CreateProperties();

    protected abstract IMessageFactory CreateMessageFactory();

    private readonly WeakReference attrs = new WeakReference(null);

    private readonly WeakReference infos = new WeakReference(null);

    private readonly WeakReference props = new WeakReference(null);

    protected MessageDriverBase()
    {
    }

    /// <summary>
    /// Returns the value of the "ProtocolType" property
    /// </summary>
    public int ProtocolType
    {
        get { return GetProtocolType(); }
    }

    /// <summary>
    /// Returns the value of the "Attributes" property
    /// </summary>
    public IAttributeCollection Attributes
    {
        get
        {
            lock (attrs)
            {
                if (!(attrs.Target is IAttributeCollection collection))
                {
                    collection = CreateAttributes();
                    attrs.Target = collection;
                }

                return collection;
            }
        }
    }

    /// <summary>
    /// Returns the value of the "Messages" property
    /// </summary>
    public IMessageInfoCollection Messages
    {
        get
        {
            lock (infos)
            {
                if (!(infos.Target is IMessageInfoCollection collection))
                {
                    collection = CreateMessages();
                    infos.Target = collection;
                }

                return collection;
            }
        }
    }

    /// <summary>
    /// Returns the value of the "Properties" property
    /// </summary>
    public IPropertyInfoCollection Properties
    {
        get
        {
            lock (props)
            {
                if (!(props.Target is IPropertyInfoCollection collection))
                {
                    collection = CreateProperties();
                    props.Target = collection;
                }

                return collection;
            }
        }
    }

    public IMessageFactory CreateFactory()
    {
        return CreateMessageFactory();
    }

    internal interface IDriverLoader
    {
        int GetDriverIndex(byte[] data);

        IMessageDriver CreateDriver(byte[] data);
    }
}

internal sealed class PropertyInfoCollection2 : IPropertyInfoCollection
{
    private readonly BinaryIndex index;

    private readonly KeyIndex keyIndex;

    internal PropertyInfoCollection2(BinaryIndex index, int row)
    {
        this.index = index;
        this.keyIndex = new KeyIndex(index.GetRow(row));
    }

    /// <summary>
    /// Returns the value of the indexer with the specified key.
    /// </summary>
    IPropertyInfo IPropertyInfoCollection.this[string name]
    {
        get
        {
            int i = index.FindString(name);

            if (i == 0)
            {
                throw new ArgumentNullException(StringTable.Get(868784249),
                    ExceptionMessages.GetText09());
            }

            KeyIndex keys = keyIndex;
            int row = keys.FindIntKey(index, i);

            if (row < 0)
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), name),
                    StringTable.Get(868784238));
            }

            PropertyLink link = new PropertyLink(index.GetRow(row));

            return link.CreatePropertyInfo(index);
        }
    }

    IEnumerator<IPropertyInfo> IEnumerable<IPropertyInfo>.GetEnumerator()
    {
        return CreateEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return CreateEnumerator();
    }

    private IEnumerator<IPropertyInfo> CreateEnumerator()
    {
        IEnumerator<PropertyLink> items = keyIndex.EnumerateItems(index);

        while (items.MoveNext())
        {
            yield return items.Current.CreatePropertyInfo(index);
        }
    }
}

internal sealed class MessagePropertyCollection : IPropertyInfoCollection
{
    private readonly TableReader tables;

    private readonly int offset;

    internal MessagePropertyCollection(TableReader tables, int offset)
    {
        this.tables = tables;
        this.offset = offset;
    }

    /// <summary>
    /// Returns the value of the indexer with the specified key.
    /// </summary>
    public IPropertyInfo this[string name]
    {
        get
        {
            if (name == null)
            {
                throw new ArgumentNullException(StringTable.Get(868782444),
                    ExceptionMessages.GetText09());
            }

            if (offset == 0)
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), name));
            }

            int nameIndex = tables.FindStringIndex(name);

            if (nameIndex == 0)
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), name),
                    StringTable.Get(868782433));
            }

            int headerIndex = tables.LookupByKey(offset, nameIndex);

            if (headerIndex == 0)
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), name),
                    StringTable.Get(868782486));
            }

            return CreatePropertyInfo(nameIndex, headerIndex);
        }
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection
    ///
    /// </summary>
    /// <returns>An enumerator that iterates through the collection.
    ///
    /// </returns>
    public IEnumerator<IPropertyInfo> GetEnumerator()
    {
        if (offset == 0)
        {
            yield break;
        }

        ByteStreamReader reader = tables.ReadRecord(offset);
        int count = reader.ReadInt32();

        while (count-- > 0)
        {
            int nameIndex = reader.ReadInt32();
            int headerIndex = reader.ReadInt32();

            if (tables.GetHeaderCached(headerIndex).HasWideIndexes())
            {
                continue;
            }

            yield return CreatePropertyInfo(nameIndex, headerIndex);
        }
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    ///
    /// </summary>
    /// <returns>An enumerator that iterates through the collection.
    ///
    /// </returns>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private IPropertyInfo CreatePropertyInfo(int nameIndex, int headerIndex)
    {
        string name = tables.ReadRecord(nameIndex).ReadAsciiString();
        TableHeader2 header = tables.GetHeaderCached(headerIndex);

        AttributeMap attrs = new AttributeMap();
        PackedFieldMask mask = new PackedFieldMask(tables.ReadRecord(header.fieldRows).ReadInt32());

        AttributeMap kindAttrs = attrs.WithKind(mask.IsEmpty() ? StringTable.Get(868782526) : StringTable.Get(868782475));

        tables.CreateAccessor(header.typeRows, null).WriteAttributes(kindAttrs, tables.ReadRecord(header.fieldRows));

        return new PropertyDefinition(name, kindAttrs);
    }
}

// 006 holds the copy that is built (one assembly): this one stays out.
#if ACE_008_DUPLICATES
internal sealed class RijndaelBlockCipher : IRawBuffer, IDisposable
{
    private readonly RijndaelManaged cipher;

    private readonly ICryptoTransform encryptor;

    private readonly ICryptoTransform decryptor;

    public RijndaelBlockCipher(byte[] key)
    {
        cipher = new RijndaelManaged();
        cipher.KeySize = key.Length * 8;
        cipher.Key = key;
        cipher.Padding = PaddingMode.None;
        cipher.Mode = CipherMode.ECB;

        encryptor = cipher.CreateEncryptor();
        decryptor = cipher.CreateDecryptor();
    }

    ~RijndaelBlockCipher()
    {
        Dispose(false);
    }

    int IRawBuffer.GetSize()
    {
        return cipher.BlockSize / 8;
    }

    void IRawBuffer.SetBuffer(byte[] block)
    {
        encryptor.TransformBlock(block, 0, cipher.BlockSize / 8, block, 0);
    }

    void IRawBuffer.WriteBuffer(byte[] block)
    {
        decryptor.TransformBlock(block, 0, cipher.BlockSize / 8, block, 0);
    }

    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            encryptor.Dispose();
            decryptor.Dispose();
            cipher.Dispose();
        }
    }
}
#endif

internal struct EmptyMessageInfo : IMessageInfo
{
    string IMessageInfo.Id
    {
        get { return null; }
    }

    IAttributeCollection IMessageInfo.Attributes
    {
        get { return new AttributeMap(); }
    }

    IPropertyInfoCollection IMessageInfo.Properties
    {
        get { return default(PropertyInfoList); }
    }
}

internal struct RecordHeader
{
    internal readonly int FirstIndex;

    internal readonly int SecondIndex;

    internal readonly int ThirdIndex;

    internal readonly int FourthIndex;

    internal RecordHeader(ByteStreamReader reader)
    {
        this.FirstIndex = reader.ReadInt32();
        this.SecondIndex = reader.ReadInt32();
        this.ThirdIndex = reader.ReadInt32();
        this.FourthIndex = reader.ReadInt32();
    }
}

// 006 holds the copy that is built (one assembly): this one stays out.
#if ACE_008_DUPLICATES
internal struct Crc32
{
    private readonly uint[] table;

    public Crc32(int polynomial)
    {
        if (polynomial == 0)
        {
            throw new ArgumentException(ResourceStrings.GetText2(),
                StringTable.Get(868784289));
        }

        table = GetTable((uint)polynomial);
    }

    private static Dictionary<uint, WeakReference> map = new Dictionary<uint, WeakReference>();

    public int GetHighBitMask()
    {
        return (int)table[256];
    }

    public static int ComputeCrc(int polynomial, byte[] data)
    {
        return ComputeCrcRange(polynomial, data, 0, data.Length);
    }

    public static int ComputeCrcRange(int polynomial, byte[] data, int offset, int length)
    {
        if (polynomial == 0)
        {
            throw new ArgumentException(ResourceStrings.GetText2(),
                StringTable.Get(868784342));
        }

        uint[] crcTable = GetTable((uint)polynomial);
        uint crc = crcTable[256];

        while (length-- > 0)
        {
            crc = crcTable[((int)crc ^ data[offset++]) & 255] ^ crc >> 8;
        }

        return (int)crc;
    }

    public int UpdateCrcByte(int crc, byte value)
    {
        return (int)table[(crc ^ value) & 255] ^ (int)((uint)crc >> 8);
    }

    public int ContinueCrc(int crc, byte[] data)
    {
        return ContinueCrcRange(crc, data, 0, data.Length);
    }

    public int ContinueCrcRange(int crc, byte[] data, int offset, int length)
    {
        while (length-- > 0)
        {
            crc = (int)table[(crc ^ data[offset++]) & 255] ^ (int)((uint)crc >> 8);
        }

        return crc;
    }

    public int ReflectPolynomial(int value)
    {
        uint result = (uint)value;
        uint mask = table[256];
        uint bit, highBit;
        uint polynomial = table[257];
        highBit = mask ^ (mask >> 1);

        for (bit = highBit; bit != 0; bit >>= 1)
        {
            if ((result & highBit) != 0)
            {
                result = ((result ^ polynomial) << 1) + 1;
            }
            else
            {
                result <<= 1;
            }
        }

        result ^= mask;
        return (int)result;
    }

    private static uint[] GetTable(uint polynomial)
    {
        if (map.TryGetValue(polynomial, out WeakReference fromCache))
        {
            if (fromCache.Target is uint[] cache)
            {
                return cache;
            }
        }

        uint[] tab = new uint[258];

        for (uint i = 0; i <= 255; i++)
        {
            uint crc = i & 255;

            for (int bit = 0; bit < 8; bit++)
            {
                uint previous = crc;
                crc >>= 1;

                if ((previous & 1) != 0)
                {
                    crc ^= polynomial;
                }
            }

            tab[i] = crc;
        }

        tab[257] = polynomial;

        uint mask = polynomial;
        mask |= mask >> 1;
        mask |= mask >> 2;
        mask |= mask >> 4;
        mask |= mask >> 8;
        mask |= mask >> 16;
        tab[256] = mask;

        Dictionary<uint, WeakReference> temp, newMap;

        WeakReference w = new WeakReference(tab);

        temp = map;

        while (true)
        {
            if (temp.TryGetValue(polynomial, out WeakReference value))
            {
                if (value.Target is uint[] cache)
                {
                    return cache;
                }
            }

            // Values are weak, so Dictionary copy ensures that the cache will be cleared over time.
            newMap = new Dictionary<uint, WeakReference>();
            newMap.Add(polynomial, w);

            foreach (KeyValuePair<uint, WeakReference> i in temp)
            {
                var old = i.Value;

                if (old.Target != null)
                {
                    newMap.Add(i.Key, old);
                }
            }

            // While this would normally require a lock, we don't care about which thread
            // is responsible for putting the value in the map, so a real lock is unnecessary.
            var currentMap = System.Threading.Interlocked.CompareExchange(ref map, newMap, temp);

            if (currentMap == temp)
            {
                return tab;
            }

            temp = currentMap;
        }
    }
}
#endif
