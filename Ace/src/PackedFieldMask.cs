/*
 * Packs three fields into one int and reads them back: an index in the low byte, a signed field in
 * bits 8–23, and a kind in bits 24–30. Bit 31 belongs to no mask. The shifts and sign handling are
 * derived from the masks when the type is initialized.
 */
using Ace;

internal struct PackedFieldMask
{
	private const int IndexMask = 0xFF;
	private const int FieldMask = 0xFFFF00;
	private const int KindMask = 0x7F000000;

	private static readonly int IndexShift = BitOperations.CountLeadingZeros(IndexMask);
	private static readonly int FieldShift = BitOperations.CountLeadingZeros(FieldMask);
	private static readonly int KindShift = BitOperations.CountLeadingZeros(KindMask);
	private static readonly int FieldMax = FieldMask >> FieldShift;
	private static readonly int FieldSignBit = FieldMax ^ (FieldMax >> 1);
	/// <summary>
	/// This is the kind mask shifted exactly as GetKind shifts it, so it equals the kind read from
	/// a value whose kind bits are all set.
	/// </summary>
	private static readonly int EmptyKind = KindMask >> KindShift;

	private readonly int _value;

	internal PackedFieldMask(int value)
	{
		if (value == 0)
		{
			throw new InternalErrorException(9570615);
		}

		_value = value;
	}

	internal static int GetSignedMax()
	{
		return SignExtend(FieldMax ^ FieldSignBit);
	}

	internal bool IsNotEmpty()
	{
		return GetKind() != EmptyKind;
	}

	internal bool IsEmpty()
	{
		return GetKind() == EmptyKind;
	}

	internal int GetKind()
	{
		return (_value & KindMask) >> KindShift;
	}

	internal int GetSignedField()
	{
		return SignExtend((_value & FieldMask) >> FieldShift);
	}

	internal int GetIndex()
	{
		return (_value & IndexMask) >> IndexShift;
	}

	internal int GetValidIndex()
	{
		int index = GetIndex();

		if (!IsContiguousMask(index))
		{
			throw new InternalErrorException(9570616);
		}

		return index;
	}

	public override int GetHashCode()
	{
		return _value;
	}

	private static bool IsContiguousMask(int value)
	{
		if (BitOperations.CountSetBits(value) == 0)
		{
			return false;
		}

		int bits = value;

		while ((bits & 1) == 0)
		{
			bits >>= 1;
		}

		// After the trailing zeros are shifted off, a single run of ones shares no bits with
		// itself plus one. For example, 0b0110 becomes 0b11 and passes, while 0b0101 becomes 0b101
		// and fails.
		return (bits & (bits + 1)) == 0;
	}

	private static int SignExtend(int value)
	{
		if ((value & FieldSignBit) != 0)
		{
			// Setting every bit outside FieldMax to one turns a field whose sign bit is set into
			// the matching negative int.
			value |= ~FieldMax;
		}

		return value;
	}
}
