/*
 * Holds a non-null enum value and lets other value wrappers be copied into it, with their numbers
 * converted to the held enum's own type. The enum type is fixed by the value given to the
 * constructor and never changes later. CopyFrom reads the other wrapper's TypeKey, casts it to the
 * matching wrapper class, and passes its number through Enum.ToObject for the held type. Any key
 * without a branch throws ArgumentOutOfRangeException.
 */
using System;
using System.Runtime;

internal sealed class EnumBox : ValueBase
{
	private Enum value;
	/// <summary>
	/// Null is rejected because every later conversion calls GetType on the held value to find the
	/// target enum type.
	/// </summary>
	public EnumBox(Enum value)
	{
		if (value == null)
		{
			throw new ArgumentException();
		}
		this.value = value;
	}
	public Enum GetEnum()
	{
		return this.value;
	}
	public void SetEnum(Enum value)
	{
		if (value == null)
		{
			throw new ArgumentException();
		}
		this.value = value;
	}
	public override object Value()
	{
		return this.GetEnum();
	}
	/// <summary>
	/// Parses the input's text against the held enum's type, so a member name and a numeric string
	/// such as "2" are both accepted.
	/// </summary>
	public override void Value(object input)
	{
		this.SetEnum((Enum)Enum.Parse(this.GetEnum().GetType(), input.ToString()));
	}
	public override int TypeKey()
	{
		return 14;
	}
	public override ValueBase CopyFrom(ValueBase other)
	{
		// The declared type is taken from the source before the value is converted, so it has
		// already changed if the conversion then throws.
		base.SetDeclaredType(other.GetDeclaredType());
		int kind = other.TypeKey();
		switch (kind)
		{
		case 1:
			this.SetEnum((Enum)Enum.ToObject(this.value.GetType(), ((UInt16Node)other).GetValue()));
			return this;
		case 2:
			this.SetEnum((Enum)Enum.ToObject(this.value.GetType(), ((Int32Node)other).GetValue()));
			return this;
		case 7:
			this.SetEnum((Enum)Enum.ToObject(this.value.GetType(), ((Int64Value)other).GetLongValue()));
			return this;
		case 8:
			this.SetEnum((Enum)Enum.ToObject(this.value.GetType(), ((SByteBox)other).GetSByte()));
			return this;
		case 9:
			this.SetEnum((Enum)Enum.ToObject(this.value.GetType(), ((Int64Node)other).GetValue()));
			return this;
		default:
			if (kind == 14)
			{
				Type targetType = this.value.GetType();
				Enum source = ((EnumBox)other).GetEnum();
				// An enum of the same type is stored as it is, while another enum type is
				// converted through its underlying number.
				if (source.GetType() == targetType)
				{
					this.SetEnum(source);
				}
				else
				{
					this.SetEnum((Enum)Enum.ToObject(targetType, source));
				}
				return this;
			}
			if (kind == 22)
			{
				this.SetEnum((Enum)Enum.ToObject(this.value.GetType(), ((UInt32Node)other).GetValue()));
				return this;
			}
			switch (kind)
			{
			case 10:
				this.SetEnum((Enum)Enum.ToObject(this.value.GetType(), ((NativeIntNode)other).GetValue()));
				return this;
			case 11:
				this.SetEnum((Enum)Enum.ToObject(this.value.GetType(), ((UInt64Node)other).GetValue()));
				return this;
			default:
				if (kind != 23)
				{
					throw new ArgumentOutOfRangeException();
				}
				this.SetEnum((Enum)Enum.ToObject(this.value.GetType(), ((NativeLongNode)other).GetValue()));
				return this;
			}
		}
	}
	public override ValueBase Clone()
	{
		EnumBox box = new EnumBox(this.value);
		box.SetDeclaredType(base.GetDeclaredType());
		return box;
	}
}
