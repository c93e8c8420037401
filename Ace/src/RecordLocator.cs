/*
 * Locates property rows in a BinaryIndex using three values read at construction: a key column
 * position, a row count and a row table position. With these it can open the key table, search
 * rows by key, or enumerate them.
 */
using System.Collections.Generic;
using Ace;

internal struct RecordLocator : IFieldAccessor
{
	private readonly int _keyColumn;
	private readonly int _rowCount;
	private readonly int _rowTable;

	internal RecordLocator(ByteReader reader)
	{
		// The three reads consume the reader in sequence, so their order must match the stored
		// layout.
		_keyColumn = reader.ReadLength(false);
		_rowCount = reader.ReadInt32();
		_rowTable = reader.ReadLength(false);
	}

	public void Populate(BinaryIndex index, AttributeMap attributes)
	{
	}

	public string GetName(BinaryIndex index)
	{
		return StringTable.Get(868784219);
	}

	public int GetIndex(BinaryIndex index)
	{
		return 0;
	}

	internal MultiPartKey OpenTable(BinaryIndex index)
	{
		ColumnDescriptor column = new ColumnDescriptor(index.GetRow(_keyColumn));

		// Only a column of kind KeyTable is accepted; any other kind throws
		// InternalErrorException.
		if (column.Kind() != FieldKind.KeyTable)
		{
			throw new InternalErrorException(12846084);
		}

		return new MultiPartKey(index.GetRow(column.DataOffset()));
	}

	internal int FindRowIndex(BinaryIndex index, ulong key)
	{
		return index.SearchRecords<ulong>(_rowTable, _rowCount, key, new BinaryIndex.RecordComparer<ulong>(CompareKey));
	}

	internal IEnumerator<PropertyDescriptor> GetRows(BinaryIndex index)
	{
		ByteReader reader = index.GetRow(_rowTable);

		for (int i = 0; i < _rowCount; i++)
		{
			yield return new PropertyDescriptor(reader.SkipElements(3, i).ReadSubReader());
		}
	}

	private static int CompareKey(ByteReader reader, ulong key)
	{
		PropertyDescriptor descriptor = new PropertyDescriptor(reader.ReadSubReader());
		// The sign of comparing the row's property index with key tells the search which way to
		// go.
		return descriptor.GetPropertyIndex().CompareTo(key);
	}
}
