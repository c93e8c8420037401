/*
 * Converts a field's stored bytes to and from caller values through a chain of virtual hooks.
 * Reads go GetValue, GetValueOrDefault, ReadValue and then Interpret, and writes go SetValue,
 * ToBytes, SetBytes, WriteBytes and then the base class's WriteBytes. Status goes GetStatus then
 * CheckStatus. Overriding a later hook changes that one step and leaves the entry points alone, as
 * BoundedBytesProperty does with CheckStatus, ReadValue and SetBytes.
 */
using System;
using System.Globalization;
using Ace;

/*
 * Base of the byte-string accessors of the table driver (TrimmedBytes, Binary, BoundedBytes, Text).
 * A value is the field's bytes: read as byte[] (no type), string or char[] (in the factory's
 * Encoding); written from any of them. Subclasses override one of two sets of hooks that stand for
 * the same steps: WriteTo/WriteDescription (attributes), GetStatus/CheckStatus,
 * GetValueOrDefault/ReadValue, SetBytes/WriteBytes; the other set keeps its default.
 */
internal abstract class BaseBytesProperty : RecordAccessorBase
{
    protected BaseBytesProperty(TableReader table, BitRecord record, ByteStreamReader reader)
        : base(table, record)
    {
    }

    internal override void WriteAttributes(AttributeMap attributes, ByteStreamReader reader)
    {
        WriteTo(attributes, reader);
    }

    internal virtual void WriteTo(AttributeMap attributes, ByteStreamReader reader)
    {
        WriteDescription(attributes, reader);
    }

    internal virtual void WriteDescription(AttributeMap attributes, ByteStreamReader reader)
    {
        // GetOffset's result serves as the field size here, as in BoundedBytesProperty, and
        // becomes the maximum length.
        WriteLength(attributes, 0, GetOffset(reader));
    }

    internal override PropertyStatus GetStatus(ByteStreamReader reader, int index)
    {
        return CheckStatus(reader, index);
    }

    internal virtual PropertyStatus CheckStatus(ByteStreamReader reader, int index)
    {
        // GetOffset returns -1 for a disabled field, and it gets a clone so the reader passed on
        // to ReadBytes keeps its position.
        if (GetOffset(reader.Clone()) == -1)
        {
            return PropertyStatus.Disabled;
        }
        return Interpret(ReadBytes(reader, index));
    }

    internal override object GetValue(ByteStreamReader reader, int index, object type)
    {
        return GetValueOrDefault(reader, index, type);
    }

    internal virtual object GetValueOrDefault(ByteStreamReader reader, int index, object type)
    {
        return ReadValue(reader, index, type);
    }

    internal virtual object ReadValue(ByteStreamReader reader, int index, object type)
    {
        return Interpret(ReadBytes(reader, index), type);
    }

    internal override void SetValue(ByteStreamReader reader, int index, object value)
    {
        SetBytes(reader, index, ToBytes(value));
    }

    protected internal virtual void SetBytes(ByteStreamReader reader, int index, byte[] value)
    {
        WriteBytes(reader, index, value);
    }

    /// <summary>
    /// Hides the base WriteBytes with an overridable version whose default stores the bytes
    /// unchanged through the base class.
    /// </summary>
    protected internal virtual new void WriteBytes(ByteStreamReader reader, int index, byte[] value)
    {
        base.WriteBytes(reader, index, value);
    }

    /// <summary>Describes a byte string of minimum..maximum bytes.</summary>
    protected void WriteLength(AttributeMap attributes, int minimum, int maximum)
    {
        attributes.WithSubject(StringTable.Get(868782196));
        // The target is the minimum and maximum joined by a colon in invariant digits, so 0 and 15
        // give 0:15.
        attributes.WithTarget(minimum.ToString(CultureInfo.InvariantCulture) + ":" + maximum.ToString(CultureInfo.InvariantCulture));
    }

    protected void WriteBytes(AttributeMap attributes, int minimum, int maximum)
    {
        WriteLength(attributes, minimum, maximum);
    }

    /// <summary>Status of stored bytes: any byte string is a value.</summary>
    protected PropertyStatus Interpret(byte[] bytes)
    {
        return PropertyStatus.Ok;
    }

    protected PropertyStatus CheckBytes(byte[] bytes)
    {
        return Interpret(bytes);
    }

    protected object Interpret(byte[] bytes, object type)
    {
        if (type == null || type == typeof(byte[]))
        {
            // The same array is returned, without a copy.
            return bytes;
        }
        if (type == typeof(string))
        {
            return GetContext().Encoding.GetString(bytes);
        }
        if (type == typeof(char[]))
        {
            return GetContext().Encoding.GetChars(bytes);
        }
        throw new ArgumentException(ExceptionMessages.GetText24(), nameof(type));
    }

    protected object ConvertBytes(byte[] bytes, object type)
    {
        return Interpret(bytes, type);
    }

    /// <summary>
    /// Null is rejected; a byte[] is passed on as the same array, while string and char[] are
    /// encoded with the factory's Encoding, so text written here reads back through the same
    /// encoding in Interpret.
    /// </summary>
    private byte[] ToBytes(object value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value), ExceptionMessages.GetText18());
        }
        byte[] bytes = value as byte[];
        if (bytes != null)
        {
            return bytes;
        }
        string text = value as string;
        if (text != null)
        {
            return GetContext().Encoding.GetBytes(text);
        }
        char[] chars = value as char[];
        if (chars != null)
        {
            return GetContext().Encoding.GetBytes(chars);
        }
        throw new ArgumentException(ExceptionMessages.GetText24(), nameof(value));
    }
}
