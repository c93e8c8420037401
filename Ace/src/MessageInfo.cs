/*
 * Describes one message type of a table driver, along with the slot and header records it is built
 * from. MessageInfo reads its id, attributes and property list from the TableReader's type entry
 * for its message id when asked. It caches attributes and properties behind weak references, so
 * they are rebuilt after a collection. SlotLocator keeps a reader position and later turns it into
 * a column count or size. HeaderInfo reads a code, then two indices, then a stride and checksum
 * only when the code is nonzero.
 */
using System;
using System.Globalization;
using Ace;

internal struct SlotLocator : IFieldAccessor
{
	/// <summary>
	/// Reader position taken at construction; each later lookup reads again from this offset
	/// instead of holding on to the reader.
	/// </summary>
	private readonly int _position;

	internal SlotLocator(ByteReader reader)
	{
		_position = reader.GetPosition();
	}

	public void Populate(BinaryIndex index, AttributeMap attributes)
	{
	}

	public string GetName(BinaryIndex index)
	{
		return StringTable.Get(868784597);
	}

	public int GetIndex(BinaryIndex index)
	{
		// One less than FindIndex, so a column count of 3 gives index 2.
		return FindIndex(index) - 1;
	}

	internal int FindIndex(BinaryIndex index)
	{
		return ColumnDescriptor.ReadColumnCount(index, _position);
	}

	internal int FindIndexIn(MessageFactory2 factory)
	{
		return ColumnDescriptor.ReadColumnSize(factory, _position);
	}
}

internal struct HeaderInfo
{
	private readonly int _code;
	private readonly int _startIndex;
	private readonly int _endIndex;
	private readonly int _stride;
	private readonly ulong _checksum;

	internal HeaderInfo(ByteReader reader)
	{
		_code = reader.ReadInt32();
		_startIndex = reader.ReadLength(true);
		_endIndex = reader.ReadLength(false);

		// A zero code ends the header after the two indices, so stride and checksum are left at 0
		// and no further bytes are consumed.
		if (_code == 0)
		{
			_stride = 0;
			_checksum = 0;
			return;
		}

		_stride = reader.ReadLength(true);
		// The checksum is read through a decimal range of 1 to ulong.MaxValue, so a value read
		// here is never 0.
		_checksum = decimal.ToUInt64(reader.ReadBounded(decimal.One, new decimal(ulong.MaxValue)));
	}

	internal ResultCode GetTable()
	{
		return ResultCode.FromAltCode(_code);
	}

	internal int GetStartIndex()
	{
		return _startIndex;
	}

	internal int GetEndIndex()
	{
		return _endIndex;
	}

	internal int GetStride()
	{
		return _stride;
	}

	internal ulong GetChecksum()
	{
		return _checksum;
	}
}

internal sealed class MessageInfo : IMessageInfo
{
	private readonly TableReader _set;
	private readonly int _messageId;

	/// <summary>
	/// Weak caches: the built collections may be collected and are then rebuilt on the next access.
	/// Each WeakReference is also the lock for its own property.
	/// </summary>
	private readonly WeakReference attributes = new WeakReference(null);
	private readonly WeakReference properties = new WeakReference(null);

	internal MessageInfo(TableReader set, int messageId)
	{
		_set = set;
		_messageId = messageId;
	}

	public string Id
	{
		get { return _set.ReadRecord(_set.GetTypeEntry(_messageId).Id).ReadAsciiString(); }
	}

	public IAttributeCollection Attributes
	{
		get
		{
			lock (attributes)
			{
				IAttributeCollection attr = attributes.Target as IAttributeCollection;

				if (attr == null)
				{
					attributes.Target = attr = new AttributeMap()
						.WithKind(Convert.ToString(GetMinimumCount(), CultureInfo.InvariantCulture))
						.WithSource(_set.GetTypeEntry(_messageId).Kind.Text);
				}

				return attr;
			}
		}
	}

	public IPropertyInfoCollection Properties
	{
		get
		{
			lock (properties)
			{
				IPropertyInfoCollection props = properties.Target as IPropertyInfoCollection;

				if (props == null)
				{
					properties.Target = props = new MessagePropertyCollection(_set, _set.GetTypeEntry(_messageId).EntryListRef);
				}

				return props;
			}
		}
	}

	private int GetMinimumCount()
	{
		ByteStreamReader reader = _set.ReadRecord(_set.GetTypeEntry(_messageId).DefinitionRef);

		// Only a definition record whose first Int32 is 1 carries a RecordHeader. Any other
		// leading value, a SecondIndex of 0 or less, or a remainder of 0 or less yields 0.
		if (reader.ReadInt32() == 1)
		{
			RecordHeader header = new RecordHeader(reader);

			if (header.SecondIndex > 0)
			{
				// For example, a root count of 100, FirstIndex 10, ThirdIndex 6 and SecondIndex 4
				// give (100 - 10 - 6) / 4 = 21, using integer division.
				int sum = _set.ReadRootCount() - header.FirstIndex - header.ThirdIndex;

				if (sum > 0)
				{
					return sum / header.SecondIndex;
				}
			}
		}

		return 0;
	}
}
