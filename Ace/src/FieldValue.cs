/*
 * Base of the structured driver's column values: New picks a subclass from the resolved column
 * kind, and Create or CreateFrom then run Reset or Load on it, so the value returned holds
 * defaults or stored contents. The static helpers read and write the stream form and throw
 * InternalErrorException on truncated, overflowing or out-of-range input.
 */
using System.IO;
using Ace;

/*
 * A value of the structured driver's messages, built from the column that describes it. A stored
 * value is a sequence of varints in ByteReader's form: the first byte carries the continuation
 * bit (0x80), the sign bit (0x40, the value starts at -64) and 6 bits, each further byte the
 * continuation bit and 7 bits, most significant first.
 */
internal abstract class FieldValue
{
    private readonly MessageFactory2 schema;
    private readonly int index;

    protected FieldValue(MessageFactory2 schema, int index)
    {
        this.schema = schema;
        this.index = index;
    }

    internal abstract void Reset();

    internal abstract void Load(Stream stream);

    internal abstract void Save(Stream stream);

    internal abstract bool HasField(int field);

    internal abstract bool HasValueAt(int field, int index);

    internal abstract bool MatchesValue(int field, object type);

    internal abstract object GetValue(int field, int index);

    internal abstract void SetValue(int field, int index, object value);

    internal abstract bool TryReadRef(int field, object type, ref object value);

    internal abstract bool TryFetch(int field, ref object value);

    internal abstract int GetFieldType(int field);

    internal abstract bool IsInitialized();

    internal abstract bool CheckInitialized(int field, int index);

    internal abstract decimal ComputeSize(ColumnType type, ByteReader reader);

    internal MessageFactory2 GetSchema()
    {
        return this.schema;
    }

    /// <summary>The data record of this value's column.</summary>
    internal ByteReader GetDescriptor()
    {
        return this.schema.GetDriver().GetRow(this.index);
    }

    /// <summary>Evaluates the expression at row against this value.</summary>
    internal long ComputeFieldSize(int row)
    {
        // The abstract ComputeSize is passed as a delegate, so the evaluator can call back into
        // the subclass while working through the expression.
        return ExpressionEvaluator.Evaluate(this.schema.GetDriver().GetRow(row), ComputeSize);
    }

    /// <summary>A new value of the column at row, with its defaults.</summary>
    internal static FieldValue Create(MessageFactory2 schema, int row)
    {
        FieldValue value = New(schema, row);
        value.Reset();
        return value;
    }

    /// <summary>A value of the column at row, read from stream.</summary>
    internal static FieldValue CreateFrom(MessageFactory2 schema, int row, Stream stream)
    {
        FieldValue value = New(schema, row);
        value.Load(stream);
        return value;
    }

    private static FieldValue New(MessageFactory2 schema, int row)
    {
        BinaryIndex driver = schema.GetDriver();
        // The column is resolved against the driver before its kind is read, and each value class
        // gets the column's data offset, not the row.
        ColumnDescriptor column = new ColumnDescriptor(driver.GetRow(row)).Resolve(driver);
        switch (column.Kind())
        {
            case FieldKind.KeyTable:
                return new UlongValue(schema, column.DataOffset());
            case FieldKind.Boolean:
                return new BooleanField(schema, column.DataOffset());
            case FieldKind.String:
                return new StringProperty(schema, column.DataOffset());
            case FieldKind.Integer:
                return new DecimalCodec(schema, column.DataOffset());
            case FieldKind.Array:
                return new ArrayProperty(schema, column.DataOffset());
            case FieldKind.Structure:
                return new NestedNode(schema, column.DataOffset());
            // Alias, Union and any unlisted kind throw, so only the six kinds above produce
            // values.
            default:
                throw new InternalErrorException(12780800);
        }
    }

    internal static decimal ReadVarDecimal(Stream stream, decimal minimum, decimal maximum)
    {
        int current = ReadByte(stream);
        // The first byte gives the sign and the low 6 bits: 0x7F decodes to -64 + 63 = -1, and
        // 0x81 0x05 to 1 * 128 + 5 = 133.
        decimal value = (current & 0x40) != 0 ? -64m : 0m;
        value += current & 0x3F;
        while ((current & 0x80) != 0)
        {
            current = ReadByte(stream);
            // Checked before each shift, so value * 128 plus up to 127 never leaves decimal's
            // range; too long an encoding throws instead.
            if (value > (decimal.MaxValue - 127m) / 128m || value < decimal.MinValue / 128m)
            {
                throw new InternalErrorException(12723202);
            }
            value = value * 128m + (current & 0x7F);
        }
        // The bounds apply only to the finished value; ReadVarUInt64 passes 0 and ulong.MaxValue,
        // which rejects any negative encoding.
        if (value < minimum || value > maximum)
        {
            throw new InternalErrorException(12723203);
        }
        return value;
    }

    internal static void WriteVarDecimal(Stream stream, decimal value)
    {
        // Fractions are dropped toward zero, so 2.9 is written as 2 and -2.9 as -2.
        value = decimal.Truncate(value);
        bool negative = value < 0m;
        int extra = 0;
        decimal limit = 64m;
        // Extra counts the bytes after the first; each one multiplies limit by 128, so 133 needs
        // one extra byte and a limit of 8192, while -64 still fits in one.
        while (negative ? value < -limit : value >= limit)
        {
            extra++;
            limit *= 128m;
        }
        // A negative value is shifted up by limit, which the sign bit's -64, scaled by 128 per
        // extra byte, takes back on read: -100 gives 8092, written FF 1C.
        decimal unsigned = negative ? value + limit : value;
        byte[] bytes = new byte[extra + 1];
        for (int i = extra; i > 0; i--)
        {
            // Bytes are filled from the last one back, seven bits each; only the last lacks the
            // continuation bit.
            bytes[i] = (byte)((int)(unsigned % 128m) | (i < extra ? 0x80 : 0));
            unsigned = decimal.Truncate(unsigned / 128m);
        }
        // What is left is under 64, so it fits beside the sign and continuation bits: 133 leaves 1
        // and is written 81 05.
        bytes[0] = (byte)((int)unsigned | (negative ? 0x40 : 0) | (extra > 0 ? 0x80 : 0));
        stream.Write(bytes, 0, bytes.Length);
    }

    internal static ulong ReadVarUInt64(Stream stream)
    {
        return decimal.ToUInt64(ReadVarDecimal(stream, decimal.Zero, ulong.MaxValue));
    }

    internal static void WriteVarUInt64(Stream stream, ulong value)
    {
        WriteVarDecimal(stream, value);
    }

    internal static bool ReadBool(Stream stream)
    {
        // Only 0 and 1 are valid; any other byte throws rather than counting as true.
        switch (ReadByte(stream))
        {
            case 0:
                return false;
            case 1:
                return true;
            default:
                throw new InternalErrorException(12723204);
        }
    }

    internal static void WriteBool(Stream stream, bool value)
    {
        stream.WriteByte(value ? (byte)1 : (byte)0);
    }

    internal static void ReadExactly(Stream stream, byte[] buffer, int offset, int count)
    {
        while (count > 0)
        {
            // Read may return fewer bytes than asked, so this loops; a return of 0 before count is
            // met means the stream ended and throws.
            int read = stream.Read(buffer, offset, count);
            if (read <= 0)
            {
                throw new InternalErrorException(12723205);
            }
            offset += read;
            count -= read;
        }
    }

    internal static void WriteBytes(Stream stream, byte[] buffer, int offset, int count)
    {
        stream.Write(buffer, offset, count);
    }

    private static int ReadByte(Stream stream)
    {
        int value = stream.ReadByte();
        if (value < 0)
        {
            throw new InternalErrorException(12723205);
        }
        return value;
    }
}
