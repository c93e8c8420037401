/*
 * The value wrappers BoxFactory picks besides SByteBox, DoubleBox and EnumBox, one per kind of
 * value (the class names do not follow the CLR type they hold; BoxFactory's chain is the map).
 * A numeric wrapper converts what it is given with Convert, and CopyFrom takes the other wrapper's
 * value the same way. TypeKeys 1, 2, 7, 9, 10, 11, 19, 21, 22, 23 and 24 are the ones the existing
 * CopyFrom switches read; the five wrappers those switches never name get the unused keys 3 to 6
 * and 12.
 */
using System;

internal abstract class ValueNode<T> : ValueBase
{
	private T value;

	public T GetValue()
	{
		return this.value;
	}
	public void SetValue(T value)
	{
		this.value = value;
	}
	public override object Value()
	{
		return this.value;
	}
	public override void Value(object input)
	{
		this.value = input is T ? (T)input : (T)Convert.ChangeType(input, typeof(T));
	}
	public override ValueBase Clone()
	{
		return (ValueBase)this.MemberwiseClone();
	}
	public override ValueBase CopyFrom(ValueBase other)
	{
		base.SetDeclaredType(other.GetDeclaredType());
		this.Value(other.Value());
		return this;
	}
}

internal sealed class UInt16Node : ValueNode<ushort> { public override int TypeKey() { return 1; } }
internal sealed class Int32Node : ValueNode<short> { public override int TypeKey() { return 2; } }
internal sealed class Int64Node : ValueNode<uint> { public override int TypeKey() { return 9; } }
internal sealed class UInt64Node : ValueNode<int> { public override int TypeKey() { return 11; } }
internal sealed class ULongNode : ValueNode<float> { public override int TypeKey() { return 21; } }
internal sealed class UInt32Node : ValueNode<byte> { public override int TypeKey() { return 22; } }
internal sealed class NativeLongNode : ValueNode<ulong> { public override int TypeKey() { return 23; } }
internal sealed class ByteNode : ValueNode<bool> { public override int TypeKey() { return 24; } }
internal sealed class CharValue : ValueNode<char> { public override int TypeKey() { return 3; } }
internal sealed class StringValue : ValueNode<string> { public override int TypeKey() { return 4; } }
internal sealed class ArrayValue : ValueNode<Array> { public override int TypeKey() { return 5; } }

internal sealed class Int64Value : ValueNode<long>
{
	public long GetLongValue()
	{
		return this.GetValue();
	}
	public override int TypeKey()
	{
		return 7;
	}
}

/// <summary>
/// Any object, kept as it is given.
/// </summary>
internal sealed class NativeIntNode : ValueNode<object>
{
	public override void Value(object input)
	{
		this.SetValue(input);
	}
	public override int TypeKey()
	{
		return 10;
	}
}

/// <summary>
/// A struct instance, kept as it is given.
/// </summary>
internal sealed class ObjectValue : ValueNode<object>
{
	public ObjectValue(object value)
	{
		this.SetValue(value);
	}
	public override void Value(object input)
	{
		this.SetValue(input);
	}
	public override int TypeKey()
	{
		return 12;
	}
}

internal sealed class NativeIntValue : ValueNode<IntPtr>
{
	public override void Value(object input)
	{
		this.SetValue(input is IntPtr ? (IntPtr)input : new IntPtr(Convert.ToInt64(input)));
	}
	public override int TypeKey()
	{
		return 19;
	}
}

internal sealed class UIntPtrValue : ValueNode<UIntPtr>
{
	public override void Value(object input)
	{
		this.SetValue(input is UIntPtr ? (UIntPtr)input : new UIntPtr(Convert.ToUInt64(input)));
	}
	public override int TypeKey()
	{
		return 6;
	}
}

/// <summary>
/// The types BoxFactory tests by identity.
/// </summary>
internal static class KnownTypes
{
	public static readonly Type ObjectType = typeof(object);
	public static readonly Type EnumType = typeof(Enum);
	/// <summary>
	/// System.Void: Activator cannot create it, so BoxFactory makes it uninitialized.
	/// </summary>
	public static readonly Type SpecialStructType = typeof(void);

	/// <summary>
	/// Value types kept as plain objects with their declared type rather than as a struct copy.
	/// </summary>
	public static bool IsPassThrough(Type type)
	{
		return type == typeof(decimal) || type == typeof(DateTime);
	}
}

internal static class TypeSignatures
{
	/// <summary>
	/// The type a by-ref or pointer type refers to; any other type as it is.
	/// </summary>
	public static Type StripElementType(Type type)
	{
		while (type.IsByRef || type.IsPointer)
		{
			type = type.GetElementType();
		}
		return type;
	}
}
