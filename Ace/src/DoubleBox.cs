/*
 * Holds a double within the ValueBase hierarchy and reports it under type key 18, alongside a
 * declared type kept by the base class. CopyFrom checks the other value's type key, casts it to
 * the node class paired with that key and widens its content to double. Clone copies both the
 * number and the declared type.
 */
using System;
using System.Runtime;

internal sealed class DoubleBox : ValueBase
{
	private double value;
	public DoubleBox()
	{
	}
	public double GetDouble()
	{
		return this.value;
	}
	public void SetDouble(double value)
	{
		this.value = value;
	}
	public override object Value()
	{
		return this.GetDouble();
	}
	public override void Value(object input)
	{
		this.SetDouble(Convert.ToDouble(input));
	}
	public override ValueBase Clone()
	{
		DoubleBox box = new DoubleBox();
		box.SetDouble(this.value);
		box.SetDeclaredType(base.GetDeclaredType());
		return box;
	}
	public override int TypeKey()
	{
		return 18;
	}
	public override ValueBase CopyFrom(ValueBase other)
	{
		// The declared type is copied before the conversion, so it has already changed if an
		// unknown key then throws.
		base.SetDeclaredType(other.GetDeclaredType());
		// Only the eleven listed keys are accepted. Any other key throws
		// ArgumentOutOfRangeException and leaves the current value unchanged.
		switch (other.TypeKey())
		{
		case 1:
			this.SetDouble(((UInt16Node)other).GetValue());
			return this;
		case 2:
			this.SetDouble(((Int32Node)other).GetValue());
			return this;
		case 7:
			this.SetDouble(((Int64Value)other).GetLongValue());
			return this;
		case 8:
			this.SetDouble(((SByteBox)other).GetSByte());
			return this;
		case 9:
			this.SetDouble(((Int64Node)other).GetValue());
			return this;
		case 10:
			this.SetDouble((double)((NativeIntNode)other).GetValue());
			return this;
		case 11:
			this.SetDouble(((UInt64Node)other).GetValue());
			return this;
		case 18:
			this.SetDouble(((DoubleBox)other).GetDouble());
			return this;
		case 21:
			this.SetDouble((double)((ULongNode)other).GetValue());
			return this;
		case 22:
			this.SetDouble(((UInt32Node)other).GetValue());
			return this;
		case 23:
			this.SetDouble(((NativeLongNode)other).GetValue());
			return this;
		default:
			throw new ArgumentOutOfRangeException();
		}
	}
}
