/*
 * Holds one integral field value as a decimal, which is wide enough for every long and ulong. The
 * value is loaded and saved in variable-length form and converted to and from the built-in integer
 * types. SetValue and IsInitialized both look the value up in the range set built from the
 * descriptor. IsInitialized also needs the schema to have a property at the matched range index.
 * The field exposes a single index and a single position.
 */
using System;
using System.IO;
using Ace;

internal sealed class DecimalCodec : FieldValue {
	private decimal number;

	internal DecimalCodec(MessageFactory2 factory, int fieldNumber) : base(factory, fieldNumber) {
	}

	internal override void Reset() {
	}

	internal override void Load(Stream stream) {
		// The bounds run from long.MinValue through ulong.MaxValue, so any signed or unsigned
		// 64-bit value loads.
		number = ReadVarDecimal(stream, long.MinValue, ulong.MaxValue);
	}

	internal override void Save(Stream stream) {
		WriteVarDecimal(stream, number);
	}

	internal override bool HasField(int index) {
		return index == 0;
	}

	internal override bool HasValueAt(int index, int position) {
		return position == 0;
	}

	internal override bool MatchesValue(int index, object type) {
		// These are the integer types TryReadRef can convert to; null means the caller has no
		// preference.
		return type == null || type == typeof(ulong) || type == typeof(long) || type == typeof(int) || type == typeof(short) || type == typeof(sbyte)
			|| type == typeof(uint) || type == typeof(ushort) || type == typeof(byte);
	}

	internal override object GetValue(int index, int position) {
		return number;
	}

	internal override void SetValue(int index, int position, object value) {
		decimal candidate = (decimal)value;
		// Fractions are refused: 2.5 fails because Math.Truncate gives 2.
		if (candidate != Math.Truncate(candidate))
			throw new ArgumentException(ExceptionMessages.GetText25(), StringTable.Get(868784723));
		RangeSet ranges = new RangeSet(this.GetDescriptor());
		// A negative index means the value lies in none of the descriptor's ranges.
		if (ranges.FindRangeIndex(this.GetSchema().GetDriver(), candidate) < 0)
			throw new ArgumentException(ExceptionMessages.GetText25(), StringTable.Get(868784712));
		number = candidate;
	}

	internal override bool TryReadRef(int index, object type, ref object result) {
		decimal current = (decimal)result;
		if (type == typeof(decimal))
			return true;
		if (type == null) {
			// With no requested type, the narrowest of int, long and ulong that holds the value is
			// chosen. For example, 5 gives int and 3000000000 gives long, while
			// 10000000000000000000 exceeds long.MaxValue and gives ulong. Otherwise the decimal is
			// left as it is.
			if (current >= int.MinValue && current <= int.MaxValue) { result = decimal.ToInt32(current); return true; }
			if (current >= long.MinValue && current <= long.MaxValue) { result = decimal.ToInt64(current); return true; }
			if (current >= 0 && current <= ulong.MaxValue) { result = decimal.ToUInt64(current); return true; }
			return true;
		}
		if (type == typeof(ulong)) {
			// Each typed branch checks the range first and returns false, so the decimal
			// conversion never throws.
			if (current < decimal.Zero || current > ulong.MaxValue) return false;
			result = decimal.ToUInt64(current);
			return true;
		}
		if (type == typeof(int)) {
			if (current < int.MinValue || current > int.MaxValue) return false;
			result = decimal.ToInt32(current);
			return true;
		}
		if (type == typeof(short)) {
			if (current < short.MinValue || current > short.MaxValue) return false;
			result = decimal.ToInt16(current);
			return true;
		}
		if (type == typeof(sbyte)) {
			if (current < sbyte.MinValue || current > sbyte.MaxValue) return false;
			result = decimal.ToSByte(current);
			return true;
		}
		if (type == typeof(uint)) {
			if (current < decimal.Zero || current > uint.MaxValue) return false;
			result = decimal.ToUInt32(current);
			return true;
		}
		if (type == typeof(ushort)) {
			if (current < decimal.Zero || current > ushort.MaxValue) return false;
			result = decimal.ToUInt16(current);
			return true;
		}
		if (type == typeof(byte)) {
			if (current < decimal.Zero || current > byte.MaxValue) return false;
			result = decimal.ToByte(current);
			return true;
		}
		return false;
	}

	internal override bool TryFetch(int index, ref object value) {
		// Any built-in integer type is accepted and widened to decimal, which is exact for all of
		// them.
		if (value is decimal)
			return true;
		if (value is long) {
			value = (decimal)(long)value;
			return true;
		}
		if (value is int) {
			value = (decimal)(int)value;
			return true;
		}
		if (value is short) {
			value = (decimal)(short)value;
			return true;
		}
		if (value is sbyte) {
			value = (decimal)(sbyte)value;
			return true;
		}
		if (value is uint) {
			value = (decimal)(uint)value;
			return true;
		}
		if (value is ushort) {
			value = (decimal)(ushort)value;
			return true;
		}
		if (value is byte) {
			value = (decimal)(byte)value;
			return true;
		}
		if (value is ulong) {
			value = (decimal)(ulong)value;
			return true;
		}
		return false;
	}

	internal override int GetFieldType(int index) {
		throw new InternalErrorException(12847649);
	}

	internal override bool IsInitialized() {
		RangeSet ranges = new RangeSet(this.GetDescriptor());
		int found = ranges.FindRangeIndex(this.GetSchema().GetDriver(), number);
		return found >= 0 && this.GetSchema().HasProperty(found);
	}

	internal override bool CheckInitialized(int index, int position) {
		return this.IsInitialized();
	}

	internal override decimal ComputeSize(ColumnType type, ByteReader reader) {
		switch (type) {
		// CurrentValue yields the stored number itself; FieldReference reads a length from the
		// reader and sizes the field it names.
		case ColumnType.CurrentValue:
			return number;
		case ColumnType.FieldReference:
			return this.ComputeFieldSize(reader.ReadLength(false));
		default:
			throw new InternalErrorException(12847648);
		}
	}
}
