/*
 * Base for record accessors. Subclasses supply attribute, status and typed value handling, while
 * the shared methods forward raw bit, byte and whole-record reads and writes to one BitRecord.
 * Every call takes the ByteStreamReader to work on, so an accessor stores only the table reader
 * and the record.
 */
using Ace;

internal abstract class RecordAccessorBase
{
	protected readonly TableReader store;
	private readonly BitRecord _record;

	protected RecordAccessorBase(TableReader store, BitRecord record)
	{
		this.store = store;
		_record = record;
	}

	internal abstract void WriteAttributes(AttributeMap attributes, ByteStreamReader reader);

	internal abstract PropertyStatus GetStatus(ByteStreamReader reader, int index);

	internal abstract object GetValue(ByteStreamReader reader, int index, object type);

	internal abstract void SetValue(ByteStreamReader reader, int index, object value);

	internal MessageFactory GetContext()
	{
		return _record.Context;
	}

	internal int GetLength(ByteStreamReader reader)
	{
		// Length, offset and count are computed by BitRecord static methods from the reader and
		// this record on every call; none of them is cached.
		return BitRecord.CountBits(reader, _record);
	}

	internal int GetOffset(ByteStreamReader reader)
	{
		return BitRecord.CountBytes(reader, _record);
	}

	internal int GetCount(ByteStreamReader reader)
	{
		return BitRecord.ComputeExtent(reader, _record);
	}

	internal long ReadInt64(ByteStreamReader reader, int index)
	{
		return _record.ReadBits(reader, index);
	}

	internal void WriteInt64(ByteStreamReader reader, int index, long value)
	{
		_record.WriteBits(reader, index, value);
	}

	internal byte[] ReadBytes(ByteStreamReader reader, int index)
	{
		return _record.ReadBytes(reader, index);
	}

	internal void WriteBytes(ByteStreamReader reader, int index, byte[] data)
	{
		_record.WriteBytes(reader, index, data);
	}

	internal byte[] ReadAll(ByteStreamReader reader)
	{
		return _record.ReadTail(reader);
	}

	internal void WriteAll(ByteStreamReader reader, byte[] data)
	{
		_record.ReplaceData(reader, data);
	}
}
