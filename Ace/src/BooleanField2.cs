/*
 * Exposes a stored integer field as a boolean, optionally inverted, reading and writing through
 * the base class's ReadInt64 and WriteInt64. The inversion is fixed once from the definition
 * stream. GetValue and SetValue convert between that boolean and bool or the integer types byte,
 * short, int and long. GetStatus only checks the stored length.
 */
using InternalErrorException = Ace.InternalErrorException;

internal sealed class BooleanField2 : RecordAccessorBase
{
    /// <summary>
    /// True when a stored zero means true. It comes from the definition's first Int32: 0 is normal,
    /// 1 is inverted, and any other code makes the constructor throw.
    /// </summary>
    readonly bool inverted;
    internal BooleanField2(TableReader reader, BitRecord record, ByteStreamReader definition)
        : base(reader, record)
    {
        switch (definition.ReadInt32())
        {
            case 0:
                inverted = false;
                break;
            case 1:
                inverted = true;
                break;
            default:
                throw new InternalErrorException(9570827);
        }
    }

    internal override void WriteAttributes(AttributeMap attributes, ByteStreamReader reader)
    {
        attributes.WithKey(StringTable.sp(868782217));
        attributes.WithSubject(StringTable.sp(868782196));
    }

    internal override Ace.PropertyStatus GetStatus(ByteStreamReader reader, int index)
    {
        var length = GetLength(reader.Clone());
        // A length of -1 reports the field as disabled. A boolean must occupy exactly one unit, so
        // any other length is treated as corrupt data.
        if (length == -1)
            return Ace.PropertyStatus.Disabled;
        if (length != 1)
            throw new InternalErrorException(9570827);
        return Ace.PropertyStatus.Ok;
    }

    internal override object GetValue(ByteStreamReader reader, int index, object type)
    {
        // A null type asks for the default bool. The integer types give 1 for true and 0 for false
        // in the requested width. Any other type throws ArgumentException.
        if (type == null || type == typeof(bool))
            return ReadBoolean(reader, index);
        if (type == typeof(byte))
            return ReadBoolean(reader, index) ? (byte)1 : (byte)0;
        if (type == typeof(short))
            return ReadBoolean(reader, index) ? (short)1 : (short)0;
        if (type == typeof(int))
            return ReadBoolean(reader, index) ? 1 : 0;
        if (type == typeof(long))
            return ReadBoolean(reader, index) ? 1L : 0L;
        throw new System.ArgumentException(ExceptionMessages.GetText24(), StringTable.sp(868782270));
    }

    internal override void SetValue(ByteStreamReader reader, int index, object value)
    {
        if (value is bool)
        {
            WriteBoolean(reader, index, (bool)value);
            return;
        }
        // Numbers are accepted only when they equal 0 or 1 as int, long, short or byte. Equals on
        // these boxed primitives also requires the same type, so a uint 1 or a double 1.0 reaches
        // the out-of-range throw. Values that are not IComparable throw below.
        var comparable = value as System.IComparable;
        if (comparable != null)
        {
            if (comparable.Equals(0) || comparable.Equals(0L) || comparable.Equals((short)0) || comparable.Equals((byte)0))
            {
                WriteBoolean(reader, index, false);
                return;
            }
            if (comparable.Equals(1) || comparable.Equals(1L) || comparable.Equals((short)1) || comparable.Equals((byte)1))
            {
                WriteBoolean(reader, index, true);
                return;
            }
            throw new System.ArgumentOutOfRangeException(StringTable.sp(868782259), value, ExceptionMessages.GetText25());
        }
        throw new System.ArgumentOutOfRangeException(StringTable.sp(868782248), value, ExceptionMessages.GetText24());
    }

    bool ReadBoolean(ByteStreamReader reader, int index)
    {
        // Any nonzero stored value counts as set before the XOR. For example, stored 5 reads as
        // true, or as false when inverted; stored 0 reads as true when inverted.
        return (ReadInt64(reader, index) != 0) ^ inverted;
    }

    void WriteBoolean(ByteStreamReader reader, int index, bool value)
    {
        // Applies the same XOR before storing 1 or 0, so ReadBoolean returns the value written.
        WriteInt64(reader, index, (value ^ inverted) ? 1 : 0);
    }
}
