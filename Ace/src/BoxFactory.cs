/*
 * Picks and fills a value wrapper for a value and an optional declared type. An existing ValueBase
 * is returned unchanged. Otherwise the type, or the value's runtime type, has its element type
 * stripped and is matched against a fixed chain of checks, where the first match wins. Most
 * branches create an empty wrapper and then feed the value through its Value(object) setter. The
 * enum and other value-type branches build the wrapper straight from the value and return early.
 */
using System;
using System.Runtime;
using System.Runtime.Serialization;

internal static class BoxFactory
{
	/// <summary>
	/// Matches the exact type or a class deriving from T; interfaces are not considered, and for
	/// sealed primitives only an exact match succeeds.
	/// </summary>
	private static bool IsOrDerives<T>(Type type)
	{
		Type target = typeof(T);
		return type == target || type.IsSubclassOf(target);
	}
	public static ValueBase CreateBox(object value, Type type)
	{
		ValueBase box = value as ValueBase;
		if (box != null)
		{
			return box;
		}
		if (type == null)
		{
			// With neither a value nor a type there is nothing to inspect, so an empty
			// NativeIntNode is returned.
			if (value == null)
			{
				return new NativeIntNode();
			}
			type = value.GetType();
		}
		type = TypeSignatures.StripElementType(type);
		if (type == KnownTypes.ObjectType)
		{
			box = new NativeIntNode();
			// Records the runtime type when a more specific value is passed as object. For
			// example, a string passed with typeof(object) gets the declared type string.
			if (value != null && value.GetType() != KnownTypes.ObjectType)
			{
				box.SetDeclaredType(value.GetType());
			}
		}
		else if (BoxFactory.IsOrDerives<Array>(type))
		{
			box = new ArrayValue();
		}
		else if (BoxFactory.IsOrDerives<string>(type))
		{
			box = new StringValue();
		}
		else if (BoxFactory.IsOrDerives<IntPtr>(type))
		{
			box = new NativeIntValue();
		}
		else if (BoxFactory.IsOrDerives<UIntPtr>(type))
		{
			box = new UIntPtrValue();
		}
		else if (BoxFactory.IsOrDerives<ulong>(type))
		{
			box = new NativeLongNode();
		}
		else if (BoxFactory.IsOrDerives<uint>(type))
		{
			box = new Int64Node();
		}
		else if (BoxFactory.IsOrDerives<ushort>(type))
		{
			box = new UInt16Node();
		}
		else if (BoxFactory.IsOrDerives<long>(type))
		{
			box = new Int64Value();
		}
		else if (BoxFactory.IsOrDerives<int>(type))
		{
			box = new UInt64Node();
		}
		else if (BoxFactory.IsOrDerives<short>(type))
		{
			box = new Int32Node();
		}
		else if (BoxFactory.IsOrDerives<byte>(type))
		{
			box = new UInt32Node();
		}
		else if (BoxFactory.IsOrDerives<sbyte>(type))
		{
			box = new SByteBox();
		}
		else if (BoxFactory.IsOrDerives<double>(type))
		{
			box = new DoubleBox();
		}
		else if (BoxFactory.IsOrDerives<float>(type))
		{
			box = new ULongNode();
		}
		else if (BoxFactory.IsOrDerives<bool>(type))
		{
			box = new ByteNode();
		}
		else if (BoxFactory.IsOrDerives<char>(type))
		{
			box = new CharValue();
		}
		else if (KnownTypes.IsPassThrough(type))
		{
			NativeIntNode node = new NativeIntNode();
			node.SetDeclaredType(type);
			box = node;
		}
		else if (BoxFactory.IsOrDerives<Enum>(type))
		{
			Enum enumValue;
			if (value == null)
			{
				// With no value, Activator creates the enum's default, numeric zero.
				enumValue = (Enum)Activator.CreateInstance(type);
			}
			else if (type == KnownTypes.EnumType && value is Enum)
			{
				enumValue = (Enum)value;
			}
			else
			{
				enumValue = (Enum)Enum.ToObject(type, value);
			}
			box = new EnumBox(enumValue);
			return box;
		}
		else if (BoxFactory.IsOrDerives<ValueType>(type))
		{
			if (value == null)
			{
				object instance;
				if (type == KnownTypes.SpecialStructType)
				{
					instance = FormatterServices.GetSafeUninitializedObject(KnownTypes.SpecialStructType);
				}
				else
				{
					instance = Activator.CreateInstance(type);
				}
				box = new ObjectValue(instance);
			}
			else
			{
				// A failed conversion is discarded, and the original value is wrapped unchanged.
				if (value.GetType() != type)
				{
					try
					{
						value = Convert.ChangeType(value, type);
					}
					catch
					{
					}
				}
				box = new ObjectValue(value);
			}
			return box;
		}
		else
		{
			box = new NativeIntNode();
		}
		// The setter runs only for a non-null value; a null leaves the new wrapper at its default.
		if (value != null)
		{
			box.Value(value);
		}
		return box;
	}
}
