/*
 * Exposes a property stored as a raw byte block. Status checks and value reads take all of its
 * bytes from the reader, and writes replace them. Only element index 0 is accepted, and written
 * data may not be longer than the stored extent.
 */
using System;
using System.Globalization;
using Ace;

internal sealed class BinaryCodec : BaseBytesProperty {
	internal BinaryCodec(TableReader table, BitRecord record, ByteStreamReader reader) : base(table, record, reader) {
	}

	internal override void WriteDescription(AttributeMap attributes, ByteStreamReader reader) {
		int size = BitRecord.ComputeExtent(reader, null);
		base.WriteBytes(attributes, 0, size);
	}

	internal override PropertyStatus CheckStatus(ByteStreamReader reader, int index) {
		// The count is taken from a clone, so the reader passed to ReadAll still starts at the
		// property; a count of -1 means the property is absent.
		if (GetCount(reader.Clone()) != -1)
			return CheckBytes(ReadAll(reader));
		return PropertyStatus.Disabled;
	}

	internal override object ReadValue(ByteStreamReader reader, int index, object type) {
		if (index != 0)
			throw new ArgumentException(ExceptionMessages.GetText24(), StringTable.Get(868783778));
		return ConvertBytes(ReadAll(reader), type);
	}

	protected internal override void WriteBytes(ByteStreamReader reader, int index, byte[] data) {
		if (GetCount(reader.Clone()) == -1)
			throw new InternalErrorException(13042193);
		if (BitRecord.ComputeExtent(reader.Clone(), null) < data.Length)
			throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText05(), data.Length));
		if (index != 0)
			throw new ArgumentException(ExceptionMessages.GetText24(), StringTable.Get(868783831));
		WriteAll(reader.Clone(), data);
	}
}
