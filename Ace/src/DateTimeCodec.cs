/*
 * Converts a BCD-packed date, or date and time, between its stored integer and a DateTime, long or
 * int. The constructor fixes the mode once, as a 32-bit date only or a 64-bit date and time. Every
 * status check, read and write then demands the bit width that matches that mode. IsValidDate and
 * IsValidTime check the packed fields before any DateTime is built or any raw value is accepted.
 */
using System;
using System.Globalization;
using Ace;

internal sealed class DateTimeCodec : NumericPropertyBase {
	private readonly bool dateOnly;

	internal DateTimeCodec(TableReader table, BitRecord record, ByteStreamReader reader) : base(table, record, reader) {
		// Two settings follow the base data: the first must be 0, and the second selects the mode
		// (0 for date and time, 1 for date only); any other value is rejected.
		if (reader.ReadInt32() != 0)
			throw new InternalErrorException(10749953);
		switch (reader.ReadInt32()) {
		case 0:
			dateOnly = false;
			break;
		case 1:
			dateOnly = true;
			break;
		default:
			throw new InternalErrorException(10749954);
		}
	}

	internal override void WriteAttributes(AttributeMap attributes, ByteStreamReader reader) {
		attributes.WithKey(dateOnly ? StringTable.Get(868784001) : StringTable.Get(868784017));
		WriteFlag(attributes);
	}

	internal override PropertyStatus GetStatus(ByteStreamReader reader, int index) {
		int bits = GetLength(reader.Clone());
		if (bits == -1)
			return PropertyStatus.Disabled;
		// A width that disagrees with the mode means the stored layout cannot be decoded.
		if (bits != (dateOnly ? 32 : 64))
			throw new InternalErrorException(9900289);
		ulong raw = (ulong)ReadInt64(reader, index);
		if (dateOnly) {
			if (!IsValidDate((uint)raw))
				return PropertyStatus.Invalid;
		}
		else {
			// In the 64-bit form the high 32 bits hold the date and the low 32 bits hold the time.
			if (!IsValidDate((uint)(raw >> 32)) || !IsValidTime((uint)raw))
				return PropertyStatus.Invalid;
		}
		return PropertyStatus.Ok;
	}

	internal override object GetValue(ByteStreamReader reader, int index, object type) {
		ulong raw = (ulong)ReadInt64(reader, index);
		uint date;
		uint time;
		if (dateOnly) {
			date = (uint)raw;
			time = 0;
		}
		else {
			date = (uint)(raw >> 32);
			time = (uint)raw;
			if (!IsValidTime(time))
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText21(), raw));
		}
		if (!IsValidDate(date))
			throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText21(), raw));
		if (type == null || type == typeof(DateTime)) {
			DateTimeKind kind;
			int hour;
			int minute;
			int second;
			int millisecond;
			int year = (int)BcdConverter.FromBcd(date >> 16 & 65535);
			int month = (int)BcdConverter.FromBcd(date >> 8 & 255);
			int day = (int)BcdConverter.FromBcd(date & 255);
			hour = 0;
			minute = 0;
			second = 0;
			millisecond = 0;
			kind = DateTimeKind.Unspecified;
			if (!dateOnly) {
				hour = (int)BcdConverter.FromBcd(time >> 24);
				minute = (int)BcdConverter.FromBcd(time >> 16 & 255);
				second = (int)BcdConverter.FromBcd(time >> 8 & 255);
				// The time word holds hh, mm and ss in whole bytes, then one nibble of tenths and
				// one nibble of kind; for example, 0x14301571 gives 14:30:15.700 with kind 1
				// (Local).
				millisecond = (int)BcdConverter.FromBcd(time >> 4 & 15) * 100;
				switch (time & 15) {
				case 2:
					break;
				case 0:
					kind = DateTimeKind.Utc;
					break;
				case 1:
					kind = DateTimeKind.Local;
					break;
				default:
					throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText21(), raw));
				}
			}
			return new DateTime(year, month, day, hour, minute, second, millisecond, kind);
		}
		if (type == typeof(long))
			return (long)raw;
		// A plain int is offered only in date-only mode, where the raw value fits in 32 bits.
		if (dateOnly && type == typeof(int))
			return (int)(long)raw;
		throw new ArgumentOutOfRangeException(StringTable.Get(868784054));
	}

	protected override long ConvertValue(int bits, object value) {
		if (bits != (dateOnly ? 32 : 64))
			throw new InternalErrorException(9900290);
		if (value is DateTime) {
			DateTime date = (DateTime)value;
			ulong raw = 0;
			if (dateOnly) {
				// The fields are summed as decimal digits and then packed by ToBcd: 5 March 2024
				// becomes 20240305, which is stored as 0x20240305.
				raw += 10000UL * (ulong)date.Year;
				raw += 100UL * (ulong)date.Month;
				raw += (ulong)date.Day;
			}
			else {
				// The result is sixteen decimal digits in the order YYYYMMDDhhmmss, tenths, kind:
				// 5 March 2024 14:30:15.7 Local builds 2024030514301571. Milliseconds below 100
				// are dropped by the division.
				raw += 1000000000000UL * (ulong)date.Year;
				raw += 10000000000UL * (ulong)date.Month;
				raw += 100000000UL * (ulong)date.Day;
				raw += 1000000UL * (ulong)date.Hour;
				raw += 10000UL * (ulong)date.Minute;
				raw += 100UL * (ulong)date.Second;
				raw += 10UL * (ulong)(date.Millisecond / 100);
				switch (date.Kind) {
				case DateTimeKind.Utc:
					break;
				case DateTimeKind.Local:
					++raw;
					break;
				case DateTimeKind.Unspecified:
					raw += 2;
					break;
				default:
					throw new ArgumentException(ExceptionMessages.GetText24());
				}
			}
			return (long)BcdConverter.ToBcd(raw);
		}
		if (dateOnly && value is int) {
			if (!IsValidDate((uint)(int)value))
				throw new ArgumentException(ExceptionMessages.GetText24());
			// The mask zero-extends, so a negative int keeps its 32-bit pattern and is not
			// sign-extended.
			return (int)value & 0xffffffffL;
		}
		if (value is long) {
			if (dateOnly) {
				// The round trip through uint rejects any long outside 0..uint.MaxValue before the
				// date check runs.
				if ((long)(ulong)(uint)(long)value != (long)value || !IsValidDate((uint)(long)value))
					throw new ArgumentException(ExceptionMessages.GetText24());
				return (long)value & 0xffffffffL;
			}
			if (!IsValidDate((uint)((long)value >> 32)) || !IsValidTime((uint)(long)value))
				throw new ArgumentException(ExceptionMessages.GetText24());
			return (long)value;
		}
		throw new ArgumentException(ExceptionMessages.GetText24());
	}

	private static bool IsValidDate(uint date) {
		if (!BcdConverter.IsValidBcd(date)) return false;
		int year = (int)BcdConverter.FromBcd(date >> 16 & 65535);
		int month = (int)BcdConverter.FromBcd(date >> 8 & 255);
		int day = (int)BcdConverter.FromBcd(date & 255);
		// Zero fields and months above 12 are refused here, before DaysInMonth would throw on
		// them.
		if (year == 0 || month == 0 || day == 0 || month > 12)
			return false;
		if (day > DateTime.DaysInMonth(year, month))
			return false;
		return true;
	}

	private static bool IsValidTime(uint time) {
		if (!BcdConverter.IsValidBcd(time))
			return false;
		// Hours must be 0–23, minutes and seconds 0–59, the tenths nibble 0–9 and the kind nibble
		// 0–2.
		if (BcdConverter.FromBcd(time >> 24 & 255) > 23 || BcdConverter.FromBcd(time >> 16 & 255) > 59 || BcdConverter.FromBcd(time >> 8 & 255) > 59 || BcdConverter.FromBcd(time >> 4 & 15) > 9 || BcdConverter.FromBcd(time & 15) > 2)
			return false;
		return true;
	}
}
