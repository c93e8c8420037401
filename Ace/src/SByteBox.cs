/*
 * Wraps a signed byte and fills it either from a loose object or from another value wrapper chosen
 * by its TypeKey. Most numeric paths narrow with C# casts. Unless the build turns on overflow
 * checking, an integer cast keeps only the low 8 bits. The Convert.ToSByte paths instead throw
 * OverflowException for values outside -128..127. Clone copies both the value and the declared
 * type.
 */
using System;
using System.Runtime;

internal sealed class SByteBox : ValueBase
{
	private sbyte value;
	public SByteBox()
	{
	}
	public sbyte GetSByte()
	{
		return this.value;
	}
	public void SetSByte(sbyte value)
	{
		this.value = value;
	}
	public override object Value()
	{
		return this.GetSByte();
	}
	/// <summary>
	/// Each boxed numeric type must be unboxed to its exact type before the cast. For example, an
	/// int 200 becomes -56 (200 - 256). Anything not matched here falls through to Convert.ToSByte,
	/// which also parses strings.
	/// </summary>
	public override void Value(object input)
	{
		if (input is byte)
		{
			this.SetSByte((sbyte)((byte)input));
			return;
		}
		if (input is short)
		{
			this.SetSByte((sbyte)((short)input));
			return;
		}
		if (input is int)
		{
			this.SetSByte((sbyte)((int)input));
			return;
		}
		if (input is long)
		{
			this.SetSByte((sbyte)((long)input));
			return;
		}
		if (input is ushort)
		{
			this.SetSByte((sbyte)((ushort)input));
			return;
		}
		if (input is uint)
		{
			this.SetSByte((sbyte)((uint)input));
			return;
		}
		if (input is ulong)
		{
			this.SetSByte((sbyte)((ulong)input));
			return;
		}
		if (input is float)
		{
			this.SetSByte((sbyte)((float)input));
			return;
		}
		if (input is double)
		{
			this.SetSByte((sbyte)((double)input));
			return;
		}
		this.SetSByte(Convert.ToSByte(input));
	}
	public override ValueBase Clone()
	{
		SByteBox box = new SByteBox();
		box.SetSByte(this.value);
		box.SetDeclaredType(base.GetDeclaredType());
		return box;
	}
	public override int TypeKey()
	{
		return 8;
	}
	public override ValueBase CopyFrom(ValueBase other)
	{
		base.SetDeclaredType(other.GetDeclaredType());
		switch (other.TypeKey())
		{
		case 1:
			this.SetSByte((sbyte)((UInt16Node)other).GetValue());
			return this;
		case 2:
			this.SetSByte((sbyte)((Int32Node)other).GetValue());
			return this;
		case 7:
			this.SetSByte((sbyte)((Int64Value)other).GetLongValue());
			return this;
		case 8:
			this.SetSByte(((SByteBox)other).GetSByte());
			return this;
		case 9:
			this.SetSByte((sbyte)((Int64Node)other).GetValue());
			return this;
		case 10:
			// This key, the enum key 14 and key 24 go through Convert.ToSByte, so out-of-range
			// values throw instead of wrapping.
			this.SetSByte(Convert.ToSByte(((NativeIntNode)other).GetValue()));
			return this;
		case 11:
			this.SetSByte((sbyte)((UInt64Node)other).GetValue());
			return this;
		case 14:
			this.SetSByte(Convert.ToSByte(((EnumBox)other).GetEnum()));
			return this;
		case 18:
			// A cast from double truncates toward zero, so -3.9 becomes -3.
			this.SetSByte((sbyte)((DoubleBox)other).GetDouble());
			return this;
		case 19:
			this.SetSByte((sbyte)(int)((NativeIntValue)other).GetValue());
			return this;
		case 21:
			this.SetSByte((sbyte)((ULongNode)other).GetValue());
			return this;
		case 22:
			this.SetSByte((sbyte)((UInt32Node)other).GetValue());
			return this;
		case 23:
			this.SetSByte((sbyte)((NativeLongNode)other).GetValue());
			return this;
		case 24:
			this.SetSByte(Convert.ToSByte(((ByteNode)other).GetValue()));
			return this;
		default:
			// Any key not listed above, such as a string or array wrapper's, is rejected.
			throw new ArgumentOutOfRangeException();
		}
	}
}
