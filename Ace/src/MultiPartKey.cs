/*
 * Describes a key made of count parts held in two index tables, one searched by number and one by
 * code, and answers lookups in either direction. Each entry is read as a FieldKey. FormatParts
 * turns all the entries into text for the owner attribute.
 */
using System.Globalization;
using System.Text;
using Ace;

internal struct MultiPartKey : IFieldAccessor {
	private readonly int count;
	private readonly int valueRow;
	private readonly int codeRow;

	internal MultiPartKey(ByteReader reader) {
		count = reader.ReadInt32();
		// With no parts, both table rows stay 0 and nothing more is read.
		if (count == 0) {
			valueRow = codeRow = 0;
			return;
		}
		valueRow = reader.ReadLength(false);
		codeRow = reader.ReadLength(false);
	}

	public void Populate(BinaryIndex index, AttributeMap attributes) {
		attributes.WithOwner(FormatParts(index));
	}

	public string GetName(BinaryIndex index) {
		return StringTable.Get(868784625);
	}

	public int GetIndex(BinaryIndex index) {
		return 0;
	}

	internal bool TryGetValue(BinaryIndex index, int code, out ulong value) {
		// A negative result from the search means the code is absent, and value is then 0.
		int row = FindIndex(index, code);
		if (row < 0) {
			value = 0;
			return false;
		}
		FieldKey key = new FieldKey(index.GetRow(row));
		value = key.GetNumber();
		return true;
	}

	internal int GetFirstPartCode(BinaryIndex index) {
		return index.GetRow(valueRow).SkipElements(3, count - 1).ReadSubReader().ReadInt32();
	}

	internal int FindLastMatch(MessageFactory2 factory) {
		BinaryIndex index = factory.GetDriver();
		int i = count;
		if (i > 0) {
			ByteReader reader = index.GetRow(valueRow);
			// Entries are scanned from last to first. The first one whose offset the factory has a
			// property for supplies the result, and 0 is returned when none match.
			while (i-- > 0) {
				FieldKey key = new FieldKey(reader.SkipElements(3, i).ReadSubReader());
				if (factory.HasProperty(key.GetOffset())) {
					ulong value = key.GetNumber();
					// The number is returned as an int, so a number above int.MaxValue is treated
					// as an internal error.
					if (value > int.MaxValue)
						throw new InternalErrorException(12847616);
					return (int)value;
				}
			}
		}
		return 0;
	}

	internal int FindIndex(BinaryIndex index, int code) {
		return index.SearchRecords(codeRow, count, code, new BinaryIndex.RecordComparer<int>(CompareCode));
	}

	internal int FindIndexByValue(BinaryIndex index, ulong value) {
		return index.SearchRecords(valueRow, count, value, new BinaryIndex.RecordComparer<ulong>(CompareNumber));
	}

	private static int CompareCode(ByteReader reader, int code) {
		FieldKey key = new FieldKey(reader.ReadSubReader());
		return key.GetWireType().CompareTo(code);
	}

	private static int CompareNumber(ByteReader reader, ulong value) {
		FieldKey key = new FieldKey(reader.ReadSubReader());
		return key.GetNumber().CompareTo(value);
	}

	private string FormatParts(BinaryIndex index) {
		StringBuilder text = new StringBuilder();
		ByteReader reader = index.GetRow(valueRow);
		for (int i = 0; i < count; ++i) {
			FieldKey key = new FieldKey(reader.SkipElements(3, i).ReadSubReader());
			// Parts after the first are preceded by a separator; each part shows the string at the
			// row named by its wire type, followed by its number.
			if (i > 0)
				text.Append(StringTable.Get(868784584));
			text.AppendFormat(CultureInfo.InvariantCulture, StringTable.Get(868784639), index.GetRow(key.GetWireType()).ReadString(), key.GetNumber());
		}
		return text.ToString();
	}
}
