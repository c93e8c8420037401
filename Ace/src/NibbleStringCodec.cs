/*
 * Stores a string of digits two per byte, low nibble first, with the character mapping supplied by
 * the encoding read at construction. With a length prefix, the first byte holds the digit count
 * and the remaining bytes hold the digits. Without a prefix, every nibble of the field is a digit.
 * GetStatus and GetValue share the same decoding, and WriteNibbles reverses it before handing the
 * bytes to WriteBytes.
 */
using System;
using System.Globalization;
using System.Text;
using Ace;

internal sealed class NibbleStringCodec : RecordAccessorBase {
	private readonly EncodingKind encoding;
	private readonly bool hasLengthPrefix;

	internal NibbleStringCodec(TableReader table, BitRecord record, ByteStreamReader reader) : base(table, record) {
		encoding = EncodingKind.FromCode(reader.ReadInt32());
		// The second setting must be 0 (no length prefix) or 1 (length prefix).
		switch (reader.ReadInt32()) {
		case 0:
			hasLengthPrefix = false;
			break;
		case 1:
			hasLengthPrefix = true;
			break;
		default:
			throw new InternalErrorException(9570820);
		}
	}

	internal override PropertyStatus GetStatus(ByteStreamReader reader, int index) {
		if (GetOffset(reader.Clone()) == -1)
			return PropertyStatus.Disabled;
		byte[] data = ReadBytes(reader, index);
		int position;
		int written;
		int i;
		int length = data.Length * 2;
		position = 0;
		if (hasLengthPrefix) {
			if (data.Length == 0)
				throw new InternalErrorException(9570821);
			length = data[0] & 0xff;
			// The count must fit in the bytes after the prefix: with 4 bytes, a count of 5 needs
			// (5+1)/2 = 3 bytes and passes, while a count of 7 needs 4 and fails.
			if ((length + 1) / 2 >= data.Length)
				return PropertyStatus.Invalid;
			position = 1;
		}
		char[] chars = new char[(data.Length - position) * 2];
		written = 0;
		while (position < data.Length) {
			int current = data[position++];
			// Each byte yields its low nibble first, so byte 0x21 gives the digit for 1 and then
			// the digit for 2.
			chars[written++] = encoding.ToDigit(current & 15);
			chars[written++] = encoding.ToDigit(current >> 4 & 15);
		}
		// Only the first length characters matter; a nibble that the encoding maps to '\0' within
		// them marks the value invalid.
		for (i = 0; i < length; ++i)
			if (chars[i] == '\0')
				return PropertyStatus.Invalid;
		return PropertyStatus.Ok;
	}

	internal override void WriteAttributes(AttributeMap attributes, ByteStreamReader reader) {
		attributes.WithKey(StringTable.Get(868782175));
		attributes.WithScope(encoding.GetLabel());
		attributes.WithSubject(StringTable.Get(868782196));
		int size = GetOffset(reader);
		if (hasLengthPrefix) {
			// One byte goes to the prefix and each remaining byte holds two digits. The count must
			// fit in that single prefix byte, so a capacity above 255 is an internal error.
			int capacity = (size - 1) * 2;
			if (capacity > 0xff)
				throw new InternalErrorException(9570822);
			attributes.WithTag(StringTable.Get(868782184) + capacity);
		} else
			attributes.WithTag(Convert.ToString(size * 2, CultureInfo.InvariantCulture));
	}

	internal override object GetValue(ByteStreamReader reader, int index, object type) {
		byte[] data = ReadBytes(reader, index);
		int length = data.Length * 2;
		int position = 0;
		if (hasLengthPrefix) {
			if (data.Length == 0)
				throw new InternalErrorException(9570823);
			length = data[0] & 0xff;
			if ((length + 1) / 2 >= data.Length)
				throw new InternalErrorException(9570824);
			position = 1;
		}
		char[] chars = new char[(data.Length - position) * 2];
		int written = 0;
		while (position < data.Length) {
			int current = data[position++];
			chars[written++] = encoding.ToDigit(current & 15);
			chars[written++] = encoding.ToDigit(current >> 4 & 15);
		}
		if (type == typeof(char[])) {
			char[] result = new char[length];
			// Decoded characters past the stated length are dropped.
			if (length > 0)
				Array.Copy(chars, 0, result, 0, length);
			return result;
		}
		if (type == null || type == typeof(string))
			return new StringBuilder().Append(chars, 0, length).ToString();
		throw new ArgumentException(ExceptionMessages.GetText24(), StringTable.Get(868782239));
	}

	internal override void SetValue(ByteStreamReader reader, int index, object value) {
		char[] chars = value as char[];
		if (chars != null) {
			WriteNibbles(reader, index, chars);
			return;
		}
		string text = value as string;
		if (text != null)
			WriteNibbles(reader, index, text.ToCharArray());
		else
			throw new ArgumentException(ExceptionMessages.GetText24(), StringTable.Get(868782228));
	}

	internal void WriteNibbles(ByteStreamReader reader, int index, char[] value) {
		int i;
		int nibble;
		int size = GetOffset(reader.Clone());
		if (size == -1)
			throw new InternalErrorException(13042177);
		byte[] data = new byte[size];
		int count;
		int capacity;
		int start;
		if (hasLengthPrefix) {
			capacity = (size - 1) * 2;
			if (capacity > 0xff)
				throw new InternalErrorException(9570825);
			// With a prefix, shorter input is allowed, and the unused bytes stay zero.
			count = value.Length;
			if (count > capacity)
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText06(), value.Length));
			data[0] = (byte)value.Length;
			start = 1;
		}
		else {
			// Without a prefix, the input must fill every nibble exactly.
			count = size * 2;
			if (value.Length != count)
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText05(), value.Length));
			start = 0;
		}
		for (i = 0; i < count; ++i) {
			nibble = encoding.FromDigit(value[i]);
			if (nibble == -1)
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText14(), value[i]));
			if (nibble < 0 || nibble > 15)
				throw new InternalErrorException(9570826);
			int target = start + i / 2;
			// Even positions fill the low nibble and odd positions the high nibble: with an
			// encoding that maps each character to its digit, "1234" becomes 0x21, 0x43.
			if ((i & 1) == 0)
				data[target] = (byte)nibble;
			else
				data[target] |= (byte)(nibble << 4);
		}
		WriteBytes(reader, index, data);
	}
}
