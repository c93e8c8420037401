/// <summary>
/// Converts between boxed integer types by way of ulong. TryNormalizeUnsigned widens a boxed
/// integer to ulong in place, and ConvertUnsigned narrows a ulong to a requested type, returning
/// null rather than truncating.
/// </summary>
internal static class NumericConverter
{
	internal static readonly byte[] empty = new byte[0];

	internal static object ConvertUnsigned(ulong value, object type)
	{
		// A null type keeps the value as ulong, and a type that is not one of the eight integer
		// types yields null.
		if (type == null || type == (object)typeof(ulong))
		{
			return value;
		}

		if (type == (object)typeof(long))
		{
			if (value > long.MaxValue)
			{
				return null;
			}

			return (long)value;
		}

		if (type == (object)typeof(int))
		{
			if (value > int.MaxValue)
			{
				return null;
			}

			return (int)value;
		}

		if (type == (object)typeof(short))
		{
			// Each branch checks the target type's maximum first: 200 requested as sbyte exceeds
			// 127 and returns null, while 100 becomes sbyte 100.
			if (value > (ulong)short.MaxValue)
			{
				return null;
			}

			return (short)value;
		}

		if (type == (object)typeof(sbyte))
		{
			if (value > (ulong)sbyte.MaxValue)
			{
				return null;
			}

			return (sbyte)value;
		}

		if (type == (object)typeof(uint))
		{
			if (value > uint.MaxValue)
			{
				return null;
			}

			return (uint)value;
		}

		if (type == (object)typeof(ushort))
		{
			if (value > ushort.MaxValue)
			{
				return null;
			}

			return (ushort)value;
		}

		if (type == (object)typeof(byte))
		{
			if (value > byte.MaxValue)
			{
				return null;
			}

			return (byte)value;
		}

		return null;
	}

	internal static bool TryNormalizeUnsigned(ref object value)
	{
		if (value is ulong)
		{
			return true;
		}

		if (value is uint)
		{
			value = (ulong)(uint)value;
			return true;
		}

		if (value is ushort)
		{
			value = (ulong)(ushort)value;
			return true;
		}

		if (value is byte)
		{
			value = (ulong)(byte)value;
			return true;
		}

		// Signed values are accepted only when they are non-negative. An int of -1 returns false
		// and leaves value untouched, while 7 becomes ulong 7.
		if (value is long)
		{
			if ((long)value < 0)
			{
				return false;
			}

			value = (ulong)(long)value;
			return true;
		}

		if (value is int)
		{
			if ((int)value < 0)
			{
				return false;
			}

			value = (ulong)(int)value;
			return true;
		}

		if (value is short)
		{
			if ((short)value < 0)
			{
				return false;
			}

			value = (ulong)(short)value;
			return true;
		}

		if (value is sbyte)
		{
			if ((sbyte)value < 0)
			{
				return false;
			}

			value = (ulong)(sbyte)value;
			return true;
		}

		return false;
	}
}
