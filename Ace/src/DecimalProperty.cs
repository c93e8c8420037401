/*
 * Stores a field as a decimal through the inherited codec; reads return a decimal, a string or
 * another numeric type, and writes accept a decimal, a numeric string or a value NumericConverter
 * can normalize to ulong.
 */
using System;
using Ace;

internal sealed class DecimalProperty : TypedPropertyStore
{
	internal DecimalProperty(TableReader store, BitRecord record, ByteStreamReader reader)
		: base(store, record, reader)
	{
	}

	internal override void WriteAttributes(AttributeMap attributes, ByteStreamReader reader)
	{
		attributes.WithKey(StringTable.Get(868783943));
		attributes.WithSubject(StringTable.Get(868782196));
		attributes.WithTarget(codec.GetTypeName());
	}

	protected override PropertyStatus ReadStatus(byte[] data)
	{
		return default(PropertyStatus);
	}

	protected override object ReadValue(byte[] data, object type)
	{
		decimal value = codec.DecodeDecimal(data);

		if (type == null || type == (object)typeof(decimal))
		{
			return value;
		}

		if (type == (object)typeof(string))
		{
			return value.ToString();
		}

		// Other types go through UInt64, which drops any fraction (12.7 becomes 12) and throws
		// OverflowException for values of -1 or less or above ulong.MaxValue.
		return NumericConverter.ConvertUnsigned(decimal.ToUInt64(value), type);
	}

	protected override void WriteValue(byte[] data, object value)
	{
		decimal number = ToDecimal(value);
		codec.EncodeDecimal(data, number);
	}

	private static decimal ToDecimal(object value)
	{
		if (value == null)
		{
			throw new ArgumentNullException(ExceptionMessages.GetText18());
		}

		if (value is decimal)
		{
			return (decimal)value;
		}

		if (value is string)
		{
			// decimal.Parse uses the current culture, so the accepted decimal separator depends on
			// the thread's locale.
			return decimal.Parse(value as string);
		}

		if (NumericConverter.TryNormalizeUnsigned(ref value))
		{
			return (ulong)value;
		}

		throw new ArgumentException(ExceptionMessages.GetText24());
	}
}
