using Ace;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

internal static class ExpressionEvaluator
{
	internal static Int64 Evaluate(ByteReader code, Operation operation)
	{
		int top;
		List<Decimal> stack = new List<Decimal>();
		decimal right, left;
		ByteReader reader = code.Clone();
		while (true)
        {
            Decimal result;
            ColumnType kind = (ColumnType)reader.ReadInt32();
            top = stack.Count - 1;
            switch (kind)
            {
                case ColumnType.End:
                    if (top != 0)
                    {
                        throw new InternalErrorException(12781824);
                    }
                    result = stack[0];
                    if (result < new Decimal(Int64.MinValue))
                    {
                        return Int64.MinValue;
                    }
                    if (result > new Decimal(Int64.MaxValue))
                    {
                        return Int64.MaxValue;
                    }
                    return unchecked((Int64)result);
                case ColumnType.Not:
                    stack[top] = stack[top] == Decimal.Zero ? Decimal.One : Decimal.Zero;
                    continue;
                case ColumnType.And:
                    right = stack[top];
                    stack.RemoveAt(top--);
                    left = stack[top];
                    stack[top] = left != Decimal.Zero && right != Decimal.Zero ? Decimal.One : Decimal.Zero;
                    continue;
                case ColumnType.Or:
                    right = stack[top];
                    stack.RemoveAt(top--);
                    left = stack[top];
                    stack[top] = left != Decimal.Zero || right != Decimal.Zero ? Decimal.One : Decimal.Zero;
                    continue;
                case ColumnType.False:
                    stack.Add(Decimal.Zero);
                    continue;
                case ColumnType.True:
                    stack.Add(Decimal.One);
                    continue;
                case ColumnType.Constant:
                    stack.Add(reader.ReadBounded(new Decimal(-1, -1, -1, true, 0), new Decimal(-1, -1, -1, false, 0)));
                    continue;
                case ColumnType.Reference:
                    ByteReader referenced = reader.ReadSubReader();
                    stack.Add(referenced.ReadBounded(new Decimal(-1, -1, -1, true, 0), new Decimal(-1, -1, -1, false, 0)));
                    continue;
                case ColumnType.Equal:
                    right = stack[top];
                    stack.RemoveAt(top--);
                    left = stack[top];
                    stack[top] = left == right ? Decimal.One : Decimal.Zero;
                    continue;
                case ColumnType.NotEqual:
                    right = stack[top];
                    stack.RemoveAt(top--);
                    left = stack[top];
                    stack[top] = left != right ? Decimal.One : Decimal.Zero;
                    continue;
                case ColumnType.GreaterThan:
                    right = stack[top];
                    stack.RemoveAt(top--);
                    left = stack[top];
                    stack[top] = left > right ? Decimal.One : Decimal.Zero;
                    continue;
                case ColumnType.GreaterThanOrEqual:
                    right = stack[top];
                    stack.RemoveAt(top--);
                    left = stack[top];
                    stack[top] = left >= right ? Decimal.One : Decimal.Zero;
                    continue;
                case ColumnType.LessThan:
                    right = stack[top];
                    stack.RemoveAt(top--);
                    left = stack[top];
                    stack[top] = left < right ? Decimal.One : Decimal.Zero;
                    continue;
                case ColumnType.LessThanOrEqual:
                    right = stack[top];
                    stack.RemoveAt(top--);
                    left = stack[top];
                    stack[top] = left <= right ? Decimal.One : Decimal.Zero;
                    continue;
            }
            stack.Add(operation.Invoke(kind, reader));
        }
    }

	internal delegate Decimal Operation(ColumnType kind, ByteReader reader);
}


internal sealed class MessageFactory2 : IMessageFactory
{
	private readonly BinaryIndex driver;
	private LookupTable2 properties;
	private System.Text.Encoding encoding = Encoding.UTF8;
	internal MessageFactory2(BinaryIndex index)
	{
		this.driver = index;
        Dictionary<int, ulong> values = new Dictionary<int, ulong>();
        {
            IEnumerator<LookupTable> entries = LookupTable.EnumerateEntries(index);
            while (entries.MoveNext())
            {
                LookupTable entry = entries.Current;
                values.Add(entry.GetNameIndex(), entry.ReadKeyValue(index));
            }
        }
		this.properties = new LookupTable2(values);
	}

    void IMessageFactory.StoreMessage(System.IO.Stream stream, IMessage message)
    {
        if (stream == null)
        {
            throw new ArgumentNullException(StringTable.sp(868784853), ExceptionMessages.GetText10());
        }
        if (message == null)
        {
            throw new ArgumentNullException(StringTable.sp(868784842), ExceptionMessages.GetText07());
        }
        ProtocolMessage protocolMessage = message as ProtocolMessage;
        if (!(message is ProtocolMessage))
        {
            throw new ArgumentException(ExceptionMessages.GetText15(), StringTable.sp(868784895));
        }
        if (protocolMessage.GetDriver() != this)
        {
            throw new ArgumentException(ExceptionMessages.GetText16(), StringTable.sp(868784884));
        }
        if (!protocolMessage.HasContent())
        {
            throw new ArgumentException(ExceptionMessages.GetText01(), StringTable.sp(868784873));
        }
        byte[] data = protocolMessage.ToBytes();
        if (data == null)
        {
            throw new ArgumentException(ExceptionMessages.GetText12(), StringTable.sp(868784414));
        }
        StreamFrameIO.WriteFrame(stream, this.driver.ProtocolType, data);
    }

    System.Text.Encoding IMessageFactory.Encoding
    {
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException(ExceptionMessages.GetText24());
            }
            if (value.CodePage != Encoding.UTF8.CodePage)
            {
                throw new ArgumentException(ExceptionMessages.GetText24());
            }
            this.encoding = value;
        }
        get
        {
            return this.encoding;
        }
    }

    Ace.IMessageDriver IMessageFactory.Driver
    {
        get
        {
            return this.driver;
        }
    }
    IMessage IMessageFactory.CreateMessage(string name)
    {
        int nameIndex = this.driver.FindString(name);
        if (nameIndex == 0)
        {
            throw new System.ArgumentNullException(StringTable.sp(868784807), ExceptionMessages.GetText08());
        }
        int messageIndex = RecordRange.FindInt(this.driver, nameIndex);
        if (messageIndex >= 0)
        {
            return new ProtocolMessage(this, messageIndex);
        }
        throw new System.ArgumentException(ExceptionMessages.GetText27(), StringTable.sp(868784807));
    }
    IMessage IMessageFactory.LoadMessage(System.IO.Stream stream)
    {
        byte[] data = StreamFrameIO.ReadFrame(stream, this.driver.ProtocolType);
        if (data == null)
        {
            throw new Ace.InternalErrorException(12724224);
        }
        if (data.Length == 0)
        {
            throw new Ace.InternalErrorException(12723201);
        }
        return new ProtocolMessage(this, data);
    }
    object IMessageFactory.GetProperty(string name, int index, object type)
    {
        ulong value;
        int nameIndex = this.driver.FindString(name);
        if (nameIndex == 0)
        {
            throw new ArgumentNullException(StringTable.sp(868784403));
        }
        if (index != 0)
        {
            throw new System.ArgumentException(System.String.Format(ExceptionMessages.GetText19(), name, index), StringTable.sp(868784392));
        }
        int entryIndex = LookupTable.FindEntryIndex(this.driver, nameIndex);
        if (entryIndex < 0)
        {
            throw new System.ArgumentException(System.String.Format(System.Globalization.CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), new object[] {
				name
			}), StringTable.sp(868784445));
        }
        value = this.properties[nameIndex];
        object converted;
        if (type == (object)typeof(string))
        {
            int valueIndex;
            LookupTable entry = new LookupTable(this.driver.GetRow(entryIndex));
            valueIndex = entry.SearchByUlongKey(this.driver, value);
            ValueSpec spec = new ValueSpec(this.driver.GetRow(valueIndex));
            return this.driver.GetRow(spec.GetTypeCode()).ReadString();
        }
        if (type == null && value <= 2147483647)
        {
            return (int)value;
        }
        converted = NumericConverter.ConvertUnsigned(value, type);
        if (converted != null)
        {
            return converted;
        }
        throw new System.ArgumentException(ExceptionMessages.GetText24(), StringTable.sp(868784434));
    }
    void IMessageFactory.SetProperty(string name, int index, object value)
    {
        int nameIndex = this.driver.FindString(name);
        if (nameIndex == 0)
        {
            throw new ArgumentNullException(StringTable.sp(868784423));
        }
        if (index != 0)
        {
            throw new System.ArgumentException(System.String.Format(ExceptionMessages.GetText19(), name, index), StringTable.sp(868784476));
        }
        if (value == null)
        {
            throw new ArgumentNullException(StringTable.sp(868784465));
        }
        int entryIndex = LookupTable.FindEntryIndex(this.driver, nameIndex);
        if (entryIndex < 0)
        {
            throw new System.ArgumentException(System.String.Format(System.Globalization.CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), new object[] {
				name
			}), StringTable.sp(868784454));
        }
        LookupTable2 current;
        string text = value as string;
        int valueIndex;
        ulong newValue;
        if (text != null)
        {
            int textIndex = this.driver.FindString(text);
            LookupTable textEntry = new LookupTable(this.driver.GetRow(entryIndex));
            valueIndex = textEntry.SearchByIntKey(this.driver, textIndex);
            if (valueIndex < 0)
            {
                throw new System.ArgumentOutOfRangeException(StringTable.sp(868784507), ExceptionMessages.GetText25());
            }
            ValueSpec spec = new ValueSpec(this.driver.GetRow(valueIndex));
            newValue = spec.GetRawValue();
        }
        else if (NumericConverter.TryNormalizeUnsigned(ref value))
        {
            LookupTable numberEntry = new LookupTable(this.driver.GetRow(entryIndex));
            if (numberEntry.SearchByUlongKey(this.driver, (ulong)value) < 0)
            {
                throw new System.ArgumentOutOfRangeException(StringTable.sp(868784496), ExceptionMessages.GetText25());
            }
            newValue = (ulong)value;
        }
        else
        {
            throw new System.ArgumentException(ExceptionMessages.GetText24(), StringTable.sp(868784485));
        }
        do
        {
            current = this.properties;
        }
        while (current != Interlocked.CompareExchange(ref this.properties, current.WithValue(nameIndex, newValue), current));
    }

    internal BinaryIndex GetDriver()
    {
        return this.driver;
    }
    internal bool HasProperty(int row)
    {
        if (row == 0)
        {
            return true;
        }
        ByteReader reader = this.driver.GetRow(row);
        return this.properties.ComputeFlag(reader);
    }
}

internal struct ValueSpec
{
	private readonly ulong rawValue;
	private readonly int typeCode;
	internal ValueSpec(ByteReader reader)
	{
		this.rawValue = Decimal.ToUInt64(reader.ReadBounded(Decimal.Zero, new Decimal(UInt64.MaxValue)));
		this.typeCode = reader.ReadLength(false);
	}

	internal ulong GetRawValue()
	{
		return this.rawValue;
	}
	internal int GetTypeCode()
	{
		return this.typeCode;
	}
}

internal struct FieldDescriptor
{
	private readonly int ordinal;
	private readonly int count;
	private readonly int size;
	private readonly int flags;
	private FieldDescriptor(ByteReader reader)
	{
		this.ordinal = reader.ReadLength(true);
		this.count = reader.ReadLength(true);
		this.size = reader.ReadLength(false);
		this.flags = reader.ReadLength(false);
	}

	internal int GetOrdinal()
	{
		return this.ordinal;
	}
	internal int GetCount()
	{
		return this.count;
	}
	internal int GetSize()
	{
		return this.size;
	}
	internal static IEnumerator<FieldDescriptor> Enumerate(BinaryIndex index, int row)
	{
        if (row > 0)
        {
            ByteReader reader = index.GetRow(row);
            for (int total = reader.ReadInt32(), item = 0; item < total; ++item)
            {
                ByteReader itemReader = reader.SkipElements(3, item).ReadSubReader();
                yield return new FieldDescriptor(itemReader);
            }
        }
	}
}

internal static class BcdConverter
{
	private readonly static ulong[] powers;
	static BcdConverter()
	{
		BcdConverter.powers = new ulong[] { 1L, 10L, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000, 1000000000, 10000000000, 100000000000, 1000000000000, 10000000000000, 100000000000000, 1000000000000000 };
	}

	internal static ulong ToBcd(ulong value)
	{
		if (value >= 10000000000000000)
		{
			throw new System.ArgumentOutOfRangeException(StringTable.sp(868783033));
		}
		ulong result = 0;
		for (int digit = BcdConverter.powers.Length - 1; digit >= 0; digit--)
		{
			ulong digitValue = 0;
			ulong power = BcdConverter.powers[digit];
			while (value >= power)
			{
				value -= power;
				digitValue++;
			}
			result = result + (digitValue << digit * 4);
		}
		return result;
	}
	internal static bool IsValidBcd(ulong value)
	{
		for (int digit = 0; digit < 16; digit++)
		{
			if (((int)(value >> digit * 4) & 15) >= 10)
			{
				return false;
			}
		}
		return true;
	}
	internal static ulong FromBcd(ulong value)
	{
		ulong result = 0;
		for (int digit = 0; digit < 16; digit++)
		{
			int digitValue = (int)(value >> digit * 4) & 15;
			if (digitValue >= 10)
			{
				throw new System.ArgumentOutOfRangeException(StringTable.sp(868783022));
			}
			result = result + (ulong)digitValue * BcdConverter.powers[digit];
		}
		return result;
	}
}

internal struct PropertyDescriptor
{
	private readonly ulong propertyIndex;
	private readonly int typeCode;
	private readonly int accessFlags;
	internal PropertyDescriptor(ByteReader reader)
	{
		this.propertyIndex = Decimal.ToUInt64(reader.ReadBounded(Decimal.One, new Decimal(UInt64.MaxValue)));
		this.typeCode = reader.ReadLength(false);
		this.accessFlags = reader.ReadLength(true);
	}

	internal ulong GetPropertyIndex()
	{
		return this.propertyIndex;
	}
	internal int GetTypeCode()
	{
		return this.typeCode;
	}
	internal int GetAccessFlags()
	{
		return this.accessFlags;
	}
    internal Ace.IPropertyInfo CreatePropertyInfo(BinaryIndex index, RecordLocator locator)
    {
        MultiPartKey key = locator.OpenTable(index);
        int row = key.FindIndexByValue(index, this.GetPropertyIndex());
        FieldKey fieldKey = new FieldKey(index.GetRow(row));
        string name = index.GetRow(fieldKey.GetWireType()).ReadString();
        AttributeMap attributes = new AttributeMap();
        ColumnDescriptor.WriteColumn(index, attributes, this.GetTypeCode(), this.GetAccessFlags());
        return new PropertyDefinition(name, attributes);
    }
}

internal sealed class MessageInfoCollection : IMessageInfoCollection, IEnumerable<IMessageInfo>
{
	private readonly TableReader reader;
	internal MessageInfoCollection(TableReader tableReader)
	{
		this.reader = tableReader;
	}

    public Ace.IMessageInfo this[string name]
    {
        get
        {
            if (name == null)
            {
                throw new ArgumentNullException(StringTable.sp(868782413), ExceptionMessages.GetText08());
            }
            int nameIndex = this.reader.FindStringIndex(name);
            if (nameIndex == 0)
            {
                throw new System.ArgumentException(ExceptionMessages.GetText27(), StringTable.sp(868782402));
            }
            int row = this.reader.FindIndexByOffset(nameIndex);
            if (row == 0)
            {
                throw new System.ArgumentException(ExceptionMessages.GetText27(), StringTable.sp(868782455));
            }
            return new MessageInfo(this.reader, row);
        }
    }

    public System.Collections.Generic.IEnumerator<Ace.IMessageInfo> GetEnumerator()
    {
        ByteStreamReader table = this.reader.GetMethodTable();
        int remaining = table.ReadInt32();
        while (remaining-- > 0)
        {
            int row = table.ReadInt32();
            if (this.reader.GetTypeEntry(row).IsFlagSet() == false)
            {
                yield return new MessageInfo(this.reader, row);
            }
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
}

internal sealed partial class ResultCode
{
	internal readonly string Text;
	private readonly int code;
	private readonly int altCode;
	private readonly ResultCode.ValueFlags flags;
	private ResultCode(int code, int altCode, string text, ResultCode.ValueFlags flags)
	{
		this.code = code;
		this.altCode = altCode;
		this.Text = text;
		this.flags = flags;
	}

    private readonly static ResultCode Undefined = new ResultCode(-1, 0, StringTable.sp(868782094), ResultCode.ValueFlags.None);
    private readonly static ResultCode Zero = new ResultCode(0, 2, StringTable.sp(868782083), ResultCode.ValueFlags.Read);
    private readonly static ResultCode One = new ResultCode(1, 1, StringTable.sp(868782135), ResultCode.ValueFlags.Write);
    private readonly static ResultCode Two = new ResultCode(2, 3, StringTable.sp(868782122), ResultCode.ValueFlags.Read | ResultCode.ValueFlags.Write);

    internal bool HasFlags()
	{
		return (this.flags & (ResultCode.ValueFlags.Read | ResultCode.ValueFlags.Write)) != ResultCode.ValueFlags.None;
	}
	internal static ResultCode FromCode(int code)
	{
		if (code == ResultCode.Zero.code)
		{
			return ResultCode.Zero;
		}
		if (code == ResultCode.One.code)
		{
			return ResultCode.One;
		}
		if (code == ResultCode.Two.code)
		{
			return ResultCode.Two;
		}
		if (code == ResultCode.Undefined.code)
		{
			return ResultCode.Undefined;
		}
		throw new Ace.InternalErrorException(9569808);
	}
	internal static ResultCode FromAltCode(int code)
	{
        if (code == ResultCode.Zero.altCode)
		{
			return ResultCode.Zero;
		}
        if (code == ResultCode.One.altCode)
		{
			return ResultCode.One;
		}
        if (code == ResultCode.Two.altCode)
		{
			return ResultCode.Two;
		}
        if (code == ResultCode.Undefined.altCode)
		{
			return ResultCode.Undefined;
		}
		throw new Ace.InternalErrorException(12846336);
	}
}

internal struct MessageHeader
{
	internal readonly int FirstValue;
	internal readonly int SecondValue;
	internal readonly int ThirdValue;
	internal MessageHeader(ByteStreamReader reader)
	{
		this.FirstValue = reader.ReadInt32();
		this.SecondValue = reader.ReadInt32();
		this.ThirdValue = reader.ReadInt32();
	}
}

internal sealed class AtomicReference<T> where T : class
{
	private volatile T value;
	public AtomicReference(T initial)
	{
		this.value = initial;
	}

	public AtomicReference()
	{
	}

	public T Get()
	{
		return this.value;
	}
	public void Set(T newValue)
	{
		this.value = newValue;
	}
	public bool CompareAndSet(T expected, T newValue)
	{
		return Interlocked.CompareExchange(ref this.value, newValue, expected) == expected;
	}
	public bool TryUpdate(T expected, T newValue)
	{
		T previous = Interlocked.CompareExchange(ref this.value, newValue, expected);
        return previous == expected || previous == newValue;
	}
	public T Exchange(T newValue)
	{
		return Interlocked.Exchange(ref this.value, newValue);
	}
}

internal abstract class NumericPropertyBase : RecordAccessorBase
{
	private readonly int defaultRecord;
	protected abstract long ConvertValue(int length, object value);
	protected NumericPropertyBase(TableReader table, BitRecord record, ByteStreamReader reader) : base(table, record)
	{
		this.defaultRecord = reader.ReadInt32();
	}
    internal override PropertyStatus GetStatus(ByteStreamReader reader, int index)
    {
        int length = GetLength(reader);
        if (length == -1)
        {
            return Ace.PropertyStatus.Disabled;
        }
        if (length < 1 || length > 64)
        {
            throw new Ace.InternalErrorException(9571072);
        }
        return Ace.PropertyStatus.Ok;
    }
    protected static object ConvertToType(long value, object type)
    {
        if (type == null || type == (object)typeof(long))
        {
            return value;
        }
        if (type == (object)typeof(System.ValueType))
        {
            if (value >= 0L && value <= 255)
            {
                return (Byte)value;
            }
            if (value >= -32768 && value <= 32767)
            {
                return (Int16)value;
            }
            if (value >= -2147483648 && value <= 2147483647)
            {
                return (Int32)value;
            }
            return value;
        }
        if (type == (object)typeof(byte))
        {
            if (value >= 0L && value <= 255 || value >> 8 == 0)
            {
                return (Byte)value;
            }
            throw new ArgumentOutOfRangeException(StringTable.sp(868783657), (object)value, ExceptionMessages.GetText25());
        }
        if (type == (object)typeof(Int16))
        {
            if (value >= -32768 && value <= 32767 || value >> 16 == 0)
            {
                return (Int16)value;
            }
            throw new ArgumentOutOfRangeException(StringTable.sp(868783710), (object)value, ExceptionMessages.GetText25());
        }
        if (type == (object)typeof(Int32))
        {
            if (value >= -2147483648 && value <= 2147483647 || value >> 32 == 0)
            {
                return (Int32)value;
            }
            throw new ArgumentOutOfRangeException(StringTable.sp(868783699), (object)value, ExceptionMessages.GetText25());
        }
        if (type == (object)typeof(bool))
        {
            if (value == 0L)
            {
                return false;
            }
            if (value == 1L)
            {
                return true;
            }
            throw new ArgumentOutOfRangeException(StringTable.sp(868783688), (object)value, ExceptionMessages.GetText25());
        }
        throw new ArgumentException(ExceptionMessages.GetText24(), StringTable.sp(868783741));
    }
    protected bool MatchesDefault(long value)
    {
        return this.defaultRecord != 0 && value == store.ReadRecord(this.defaultRecord).ReadInt64();
    }
    internal void WriteFlag(AttributeMap attributes)
    {
        attributes.WithSubject(this.defaultRecord != 0 ? StringTable.sp(868783679) : StringTable.sp(868782196));
    }
    internal override void SetValue(ByteStreamReader reader, int index, object value)
    {
        if (value == null)
        {
            if (this.defaultRecord == 0)
            {
                throw new ArgumentOutOfRangeException(StringTable.sp(868783668), (object)null, ExceptionMessages.GetText18());
            }
            this.WriteInt64(reader, index, store.ReadRecord(this.defaultRecord).ReadInt64());
            return;
        }
        this.WriteInt64(reader, index, this.ConvertValue(this.GetLength(reader.Clone()), value));
    }
}

internal sealed class BytesProperty : TypedPropertyStore
{
	internal BytesProperty(TableReader table, BitRecord record, ByteStreamReader reader) : base(table, record, reader)
	{
	}

    protected override PropertyStatus ReadStatus(byte[] data)
    {
        if (codec.DecodeInt32(data) >= 0)
        {
            return Ace.PropertyStatus.Ok;
        }
        return Ace.PropertyStatus.Invalid;
    }
    protected override void WriteValue(byte[] data, object value)
    {

        if (value == null)
        {
            throw new ArgumentNullException(ExceptionMessages.GetText18());
        }
        if (NumericConverter.TryNormalizeUnsigned(ref value) == false)
        {
            throw new ArgumentException(ExceptionMessages.GetText25());
        }
        unchecked
        {
            ulong number = (ulong)value;
            if (number > 2147483647)
            {
                throw new ArgumentException(ExceptionMessages.GetText25());
            }
            codec.EncodeInto(data, (int)number, this.GetContext().GetPropertyBuffer());
        }
    }
    internal override void WriteAttributes(AttributeMap attributes, ByteStreamReader reader)
    {
        attributes.WithKey(StringTable.sp(868783943));
        attributes.WithSubject(StringTable.sp(868782196));
        attributes.WithTag(codec.GetFormatName());
    }
    protected override object ReadValue(byte[] data, object type)
    {
        int number = codec.DecodeInt32(data);
        if (number < 0)
        {
            throw new System.InvalidOperationException(ExceptionMessages.GetText21());
        }
        if (type == null)
        {
            return number;
        }
        if (type == (object)typeof(string))
        {
            return number.ToString(StringTable.sp(868783073), System.Globalization.CultureInfo.InvariantCulture);
        }
        object converted = NumericConverter.ConvertUnsigned((ulong)number, type);
        if (converted != null)
        {
            return converted;
        }
        throw new System.ArgumentException(ExceptionMessages.GetText24());
    }
}

internal sealed class RangedProperty : NumericPropertyBase
{
	private readonly Codec valueCodec;
	private readonly long? minimum;
	private readonly long? maximum;
	internal RangedProperty(TableReader table, BitRecord record, ByteStreamReader reader, bool hasRange) : base(table, record, reader)
	{
		this.valueCodec = Codec.ForKind(reader.ReadInt32());
		if (hasRange)
		{
			int recordIndex = reader.ReadInt32();
			if (recordIndex >= 0)
			{
				this.minimum = table.ReadRecord(recordIndex).ReadInt64();
			}
			recordIndex = reader.ReadInt32();
			if (recordIndex >= 0)
			{
				this.maximum = table.ReadRecord(recordIndex).ReadInt64();
			}
			long? lower = this.minimum;
			long? upper = this.maximum;
			if (lower.GetValueOrDefault() > upper.GetValueOrDefault() && (lower.HasValue & upper.HasValue))
			{
				throw new Ace.InternalErrorException(9704960);
			}
		}
	}

    internal override Ace.PropertyStatus GetStatus(ByteStreamReader reader, int index)
    {
        int length = this.GetLength(reader.Clone());
        if (length == -1)
        {
            return Ace.PropertyStatus.Disabled;
        }
        if (length < 1 || length > 64)
        {
            throw new Ace.InternalErrorException(9570830);
        }
        long value = this.ReadInt64(reader, index);
        if (this.MatchesDefault(value) == false)
        {
            long? lower = this.minimum;
            long? upper = this.maximum;
            if ((value < lower.GetValueOrDefault() && lower.HasValue) || (value > upper.GetValueOrDefault() && upper.HasValue))
            {
                return Ace.PropertyStatus.Invalid;
            }
        }
        return Ace.PropertyStatus.Ok;
    }
    protected override long ConvertValue(int length, object value)
    {
        long number = ParseInt64(value);
        long? bound = this.minimum;
        long lower = bound.HasValue ? bound.GetValueOrDefault() : this.valueCodec.GetMaxValue(length);
        bound = this.maximum;
        long upper = bound.HasValue ? bound.GetValueOrDefault() : this.valueCodec.GetMinValue(length);
        if (number < lower || number > upper)
        {
            throw new System.ArgumentOutOfRangeException(StringTable.sp(868783769), value, ExceptionMessages.GetText25());
        }
        return this.valueCodec.Encode(length, number);
    }
    internal override void WriteAttributes(AttributeMap attributes, ByteStreamReader reader)
    {
        attributes.WithKey(StringTable.sp(868783943));
        this.WriteFlag(attributes);
        long compared;
        long? bound;
        long lower, upper;
        int length = this.GetLength(reader);
        lower = this.valueCodec.GetMaxValue(length);
        bound = this.minimum;
        compared = lower;
        if (bound.GetValueOrDefault() < compared && (bound.HasValue))
        {
            throw new Ace.InternalErrorException(9704961);
        }
        bound = this.minimum;
        compared = lower;
        if (bound.GetValueOrDefault() > compared && (bound.HasValue))
        {
            bound = this.minimum;
            lower = bound.Value;
        }
        upper = this.valueCodec.GetMinValue(length);
        bound = this.maximum;
        compared = upper;
        if (bound.GetValueOrDefault() > compared && (bound.HasValue))
        {
            throw new Ace.InternalErrorException(9704962);
        }
        bound = this.maximum;
        compared = upper;
        if (bound.GetValueOrDefault() < compared && (bound.HasValue))
        {
            bound = this.maximum;
            upper = bound.Value;
        }
        attributes.WithTarget(new System.Text.StringBuilder().Append(lower).Append(':').Append(upper).ToString());
    }
    internal override object GetValue(ByteStreamReader reader, int index, object type)
    {
        int length = this.GetLength(reader.Clone());
        long value = this.ReadInt64(reader, index);
        if (this.MatchesDefault(value))
        {
            return null;
        }
        value = this.valueCodec.Clamp(length, value);
        long? lower = this.minimum;
        long? upper = this.maximum;
        if ((value < lower.GetValueOrDefault() && lower.HasValue) || (value > upper.GetValueOrDefault() && upper.HasValue))
        {
            throw new System.InvalidOperationException(System.String.Format(System.Globalization.CultureInfo.CurrentCulture, ExceptionMessages.GetText21(), new object[] {
				value
			}));
        }
        if (type == (object)typeof(string))
        {
            return System.Convert.ToString(value, 10);
        }
        return NumericPropertyBase.ConvertToType(value, type);
    }
    private static long ParseInt64(object value)
    {
        if (value is System.ValueType)
        {
            return System.Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        unchecked
        {
            System.String text = value as System.String;
            if (text != null)
            {
                return System.Int64.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            }
            throw new ArgumentException(ExceptionMessages.GetText24(), StringTable.sp(868783758));
        }
    }
}

[System.Diagnostics.DebuggerNonUserCode]
[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class ExceptionMessages
{
	private static System.Resources.ResourceManager resourceManager;
	private static System.Globalization.CultureInfo resourceCulture;
	internal ExceptionMessages()
	{
	}

	internal static System.Resources.ResourceManager GetResourceManager()
	{
		if (resourceManager == null)
		{
			resourceManager = new System.Resources.ResourceManager(StringTable.sp(868783820), typeof(ExceptionMessages).Assembly);
		}
		return resourceManager;
	}
	internal static System.Globalization.CultureInfo GetCulture()
	{
		return resourceCulture;
	}
	internal static void SetCulture(System.Globalization.CultureInfo culture)
	{
		resourceCulture = culture;
	}
	internal static string GetText01()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783809), resourceCulture);
	}
	internal static string GetText02()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783380), resourceCulture);
	}
	internal static string GetText03()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783419), resourceCulture);
	}
	internal static string GetText04()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783395), resourceCulture);
	}
	internal static string GetText05()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783427), resourceCulture);
	}
	internal static string GetText06()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783463), resourceCulture);
	}
	internal static string GetText07()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783498), resourceCulture);
	}
	internal static string GetText08()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783533), resourceCulture);
	}
	internal static string GetText09()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783566), resourceCulture);
	}
	internal static string GetText10()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783599), resourceCulture);
	}
	internal static string GetText11()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783125), resourceCulture);
	}
	internal static string GetText12()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783160), resourceCulture);
	}
	internal static string GetText13()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783180), resourceCulture);
	}
	internal static string GetText14()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783228), resourceCulture);
	}
	internal static string GetText15()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783255), resourceCulture);
	}
	internal static string GetText16()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783283), resourceCulture);
	}
	internal static string GetText17()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783298), resourceCulture);
	}
	internal static string GetText18()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868783332), resourceCulture);
	}
	internal static string GetText19()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868784899), resourceCulture);
	}
	internal static string GetText20()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868784987), resourceCulture);
	}
	internal static string GetText21()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868785023), resourceCulture);
	}
	internal static string GetText22()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868785055), resourceCulture);
	}
	internal static string GetText23()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868785027), resourceCulture);
	}
	internal static string GetText24()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868785106), resourceCulture);
	}
	internal static string GetText25()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868785141), resourceCulture);
	}
	internal static string GetText26()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868784666), resourceCulture);
	}
	internal static string GetText27()
	{
		return ExceptionMessages.GetResourceManager().GetString(StringTable.sp(868784701), resourceCulture);
	}
}

[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[System.Diagnostics.DebuggerNonUserCode]
internal sealed partial class ResourceStrings
{
	private static System.Resources.ResourceManager resourceManager;
	private static System.Globalization.CultureInfo resourceCulture;
	internal ResourceStrings()
	{
	}

	internal static System.Resources.ResourceManager GetResourceManager()
	{
		if (resourceManager == null)
		{
			resourceManager = new System.Resources.ResourceManager(StringTable.sp(868785985), typeof(ResourceStrings).Assembly);
		}
		return resourceManager;
	}
	internal static System.Globalization.CultureInfo GetCulture()
	{
		return resourceCulture;
	}
	internal static void SetCulture(System.Globalization.CultureInfo culture)
	{
		resourceCulture = culture;
	}
	internal static string GetText1()
	{
		return ResourceStrings.GetResourceManager().GetString(StringTable.sp(868786038), resourceCulture);
	}
	internal static string GetText2()
	{
		return ResourceStrings.GetResourceManager().GetString(StringTable.sp(868786079), resourceCulture);
	}
	internal static string GetText3()
	{
		return ResourceStrings.GetResourceManager().GetString(StringTable.sp(868786111), resourceCulture);
	}
	internal static string GetText4()
	{
		return ResourceStrings.GetResourceManager().GetString(StringTable.sp(868786083), resourceCulture);
	}
}
