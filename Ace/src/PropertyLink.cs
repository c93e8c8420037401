/*
 * Reads one property entry from the index, made of a code of at least 1, the name and data row
 * indexes, and flags, and turns it into a PropertyDefinition.
 */
using Ace;

internal struct PropertyLink {
	private readonly ulong rawCode;
	private readonly int nameIndex;
	private readonly int dataIndex;
	private readonly int flags;

	internal PropertyLink(ByteReader reader) {
		rawCode = decimal.ToUInt64(reader.ReadBounded(decimal.One, ulong.MaxValue));
		nameIndex = reader.ReadLength(false);
		dataIndex = reader.ReadLength(false);
		flags = reader.ReadLength(true);
	}

	internal ulong GetRawCode() {
		return rawCode;
	}

	internal int GetNameIndex() {
		return nameIndex;
	}

	internal int GetDataIndex() {
		return dataIndex;
	}

	internal int GetFlags() {
		return flags;
	}

	internal IPropertyInfo CreatePropertyInfo(BinaryIndex index) {
		// The name comes from the row at nameIndex, while dataIndex and flags describe the column
		// written into the attributes.
		string name = index.GetRow(nameIndex).ReadString();
		AttributeMap attributes = new AttributeMap();
		ColumnDescriptor.WriteColumn(index, attributes, dataIndex, flags);
		return new PropertyDefinition(name, attributes);
	}
}
