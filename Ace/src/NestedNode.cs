/*
 * Holds at most one of a set of alternative nested fields, chosen by a type key where 0 means none
 * is held. Feature id 0 addresses the node as a whole, and any other feature id is mapped to a
 * type key through the descriptor's table. GetField then yields either the held value or a fresh
 * empty value of that alternative's type. Load and Save use the key followed by the value's own
 * encoding, and copies are made by a Save then Load round trip.
 */
using System;
using System.IO;
using Ace;

internal sealed class NestedNode : FieldValue
{
	private ulong _typeKey;
	private FieldValue _value;

	internal NestedNode(MessageFactory2 factory, int position)
		: base(factory, position)
	{
	}

	internal override void Reset()
	{
	}

	internal override void Load(Stream stream)
	{
		// The key is read as a varint bounded to the ulong range. A key of 0 has no value bytes
		// after it.
		_typeKey = decimal.ToUInt64(FieldValue.ReadVarDecimal(stream, decimal.Zero, new decimal(ulong.MaxValue)));

		if (_typeKey > 0)
		{
			int index = FindTypeIndex(_typeKey);

			if (index == -1)
			{
				throw new InternalErrorException(12780801);
			}

			// The row found gives the alternative's type code, which decides how the following
			// bytes are parsed.
			PropertyDescriptor descriptor = new PropertyDescriptor(GetSchema().GetDriver().GetRow(index));
			_value = FieldValue.CreateFrom(GetSchema(), descriptor.GetTypeCode(), stream);
		}
	}

	internal override void Save(Stream stream)
	{
		FieldValue.WriteVarDecimal(stream, _typeKey);

		if (_typeKey != 0)
		{
			_value.Save(stream);
		}
	}

	internal override bool HasField(int featureId)
	{
		ulong key = GetTypeKey(featureId);

		if (key == 0)
		{
			return false;
		}

		return FindTypeIndex(key) >= 0;
	}

	internal override bool HasValueAt(int featureId, int index)
	{
		if (featureId == 0)
		{
			return index == 0;
		}

		FieldValue field;
		GetField(featureId, out field);

		// For an alternative that is not held, GetField returns an empty field, so the question
		// goes to that empty field.
		return field.HasValueAt(0, index);
	}

	internal override bool MatchesValue(int featureId, object obj)
	{
		if (featureId == 0)
		{
			// Null and typeof(IMessage) match any node. Otherwise the other node must share this
			// node's driver and descriptor position.
			if (obj == null || obj == (object)typeof(IMessage))
			{
				return true;
			}

			NestedNode other = obj as NestedNode;

			if (other == null)
			{
				return false;
			}

			if (GetSchema().GetDriver() != other.GetSchema().GetDriver())
			{
				return false;
			}

			return other.GetDescriptor().GetPosition() == GetDescriptor().GetPosition();
		}

		FieldValue field;
		GetField(featureId, out field);

		return field.MatchesValue(0, obj);
	}

	internal override object GetValue(int featureId, int index)
	{
		if (featureId == 0)
		{
			// The whole node comes back as a new node built by a Save and Load round trip, so
			// changes to the copy do not reach this node.
			return CreateCopy();
		}

		ulong key = GetTypeKey(featureId);

		// An alternative other than the held one reads as null.
		if (_typeKey != key)
		{
			return null;
		}

		return _value.GetValue(0, index);
	}

	internal override void SetValue(int featureId, int index, object value)
	{
		if (featureId == 0)
		{
			NestedNode other = value as NestedNode;

			if (other == null)
			{
				throw new ArgumentException(ExceptionMessages.GetText24(), StringTable.Get(868784743));
			}

			if (GetSchema().GetDriver() != other.GetSchema().GetDriver() || other.GetDescriptor().GetPosition() != GetDescriptor().GetPosition())
			{
				throw new ArgumentException(ExceptionMessages.GetText24(), StringTable.Get(868784796));
			}

			if (other != this)
			{
				CopyFrom(other);
			}

			return;
		}

		ulong key = GetTypeKey(featureId);

		if (value == null)
		{
			_typeKey = 0;
			_value = null;
			return;
		}

		FieldValue field;
		// For a different alternative, the value is set on a new empty field, which then replaces
		// the held one, so setting one alternative drops the other.
		bool current = GetField(featureId, out field);
		field.SetValue(0, index, value);

		if (!current)
		{
			_typeKey = key;
			_value = field;
		}
	}

	internal override bool TryReadRef(int featureId, object value, ref object result)
	{
		if (featureId == 0)
		{
			return false;
		}

		FieldValue field;
		GetField(featureId, out field);

		return field.TryReadRef(0, value, ref result);
	}

	internal override bool TryFetch(int featureId, ref object value)
	{
		if (featureId == 0)
		{
			return false;
		}

		FieldValue field;
		GetField(featureId, out field);

		return field.TryFetch(0, ref value);
	}

	internal override int GetFieldType(int featureId)
	{
		ulong key = GetTypeKey(featureId);
		int index = FindTypeIndex(key);
		PropertyDescriptor descriptor = new PropertyDescriptor(GetSchema().GetDriver().GetRow(index));

		return descriptor.GetTypeCode();
	}

	internal override bool IsInitialized()
	{
		if (_typeKey == 0)
		{
			return true;
		}

		int index = FindTypeIndex(_typeKey);
		PropertyDescriptor descriptor = new PropertyDescriptor(GetSchema().GetDriver().GetRow(index));

		return GetSchema().HasProperty(descriptor.GetAccessFlags()) && _value.IsInitialized();
	}

	internal override bool CheckInitialized(int featureId, int index)
	{
		if (featureId == 0)
		{
			return IsInitialized();
		}

		ulong key = GetTypeKey(featureId);

		// Only the held alternative can be uninitialized; the others count as initialized.
		if (_typeKey != key)
		{
			return true;
		}

		return _value.IsInitialized();
	}

	internal override decimal ComputeSize(ColumnType type, ByteReader reader)
	{
		FieldValue field;

		switch (type)
		{
			// Each nested column type reads a feature id from the reader and asks that
			// alternative's field for the plain column type. For example, NestedLength becomes
			// Length on that field.
			case ColumnType.NestedOffset:
				GetField(reader.ReadLength(false), out field);
				return field.ComputeSize(ColumnType.Offset, reader);
			case ColumnType.NestedLength:
				GetField(reader.ReadLength(false), out field);
				return field.ComputeSize(ColumnType.Length, reader);
			case ColumnType.NestedSize:
				GetField(reader.ReadLength(false), out field);
				return field.ComputeSize(ColumnType.Size, reader);
			case ColumnType.NestedCount:
				GetField(reader.ReadLength(false), out field);
				return field.ComputeSize(ColumnType.Count, reader);
			case ColumnType.Key:
				// This is the held type key, which is 0 when nothing is held.
				return _typeKey;
			case ColumnType.Size:
				return ComputeFieldSize(reader.ReadLength(false));
			default:
				throw new InternalErrorException(12784391);
		}
	}

	private int FindTypeIndex(ulong key)
	{
		RecordLocator locator = new RecordLocator(GetDescriptor());
		BinaryIndex index = GetSchema().GetDriver();

		return locator.FindRowIndex(index, key);
	}

	/// <summary>
	/// Maps a feature id to its alternative's type key through the descriptor's table, giving 0
	/// when the id is not listed.
	/// </summary>
	private ulong GetTypeKey(int featureId)
	{
		RecordLocator locator = new RecordLocator(GetDescriptor());
		BinaryIndex index = GetSchema().GetDriver();
		MultiPartKey keys = locator.OpenTable(index);
		ulong key;

		if (!keys.TryGetValue(index, featureId, out key))
		{
			return 0;
		}

		return key;
	}

	/// <summary>
	/// Returns true with field set to _value when the feature id names the held alternative.
	/// Otherwise field is a new empty value of that alternative's type, the method returns false,
	/// and the node itself is left unchanged.
	/// </summary>
	private bool GetField(int featureId, out FieldValue field)
	{
		ulong key = GetTypeKey(featureId);

		if (key == _typeKey)
		{
			field = _value;
			return true;
		}

		int index = FindTypeIndex(key);
		PropertyDescriptor descriptor = new PropertyDescriptor(GetSchema().GetDriver().GetRow(index));
		field = FieldValue.Create(GetSchema(), descriptor.GetTypeCode());

		return false;
	}

	private NestedNode CreateCopy()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			NestedNode copy = new NestedNode(GetSchema(), GetDescriptor().GetPosition());
			Save(stream);
			stream.Seek(0, SeekOrigin.Begin);
			copy.Load(stream);

			return copy;
		}
	}

	private void CopyFrom(NestedNode other)
	{
		_typeKey = other._typeKey;

		if (_typeKey == 0)
		{
			_value = null;
			return;
		}

		int index = FindTypeIndex(_typeKey);
		PropertyDescriptor descriptor = new PropertyDescriptor(GetSchema().GetDriver().GetRow(index));

		using (MemoryStream stream = new MemoryStream())
		{
			// The other node's value is written out and read back, so this node gets its own field
			// object.
			other._value.Save(stream);
			stream.Seek(0, SeekOrigin.Begin);
			_value = FieldValue.CreateFrom(GetSchema(), descriptor.GetTypeCode(), stream);
		}
	}
}
