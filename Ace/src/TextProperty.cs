/*
 * Acts as the text variant of BaseBytesProperty. Reading hands the bytes to Interpret, with string
 * as the default target type. Writing checks the input against the capacity that GetOffset reports
 * and always writes a buffer of exactly that size.
 */
using Ace;

/// <summary>
/// A text field of fixed size in the factory's Encoding: read as a string up to the first NUL,
/// written NUL-padded.
/// </summary>
internal sealed class TextProperty : BaseBytesProperty
{
    internal TextProperty(TableReader table, BitRecord record, ByteStreamReader reader)
        : base(table, record, reader)
    {
    }

    internal override object GetValueOrDefault(ByteStreamReader reader, int index, object type)
    {
        byte[] bytes = ReadBytes(reader, index);
        // IndexOf gives -1 when there is no zero byte, so a field filled to capacity is kept
        // whole.
        int length = System.Array.IndexOf(bytes, (byte)0);
        if (length >= 0)
        {
            System.Array.Resize(ref bytes, length);
        }
        return Interpret(bytes, type ?? typeof(string));
    }

    protected internal override void SetBytes(ByteStreamReader reader, int index, byte[] value)
    {
        int capacity = GetOffset(reader.Clone());
        // A GetOffset of -1 means the field has no place. Input longer than the capacity is
        // refused rather than cut.
        if (capacity == -1)
        {
            throw new System.InvalidOperationException(ExceptionMessages.GetText13());
        }
        if (capacity < value.Length)
        {
            throw new System.ArgumentException(ExceptionMessages.GetText17());
        }
        byte[] padded = new byte[capacity];
        // The new array starts as zeros, so a 2-byte value written into capacity 4 is stored as
        // those two bytes followed by two zeros.
        System.Buffer.BlockCopy(value, 0, padded, 0, value.Length);
        WriteBytes(reader, index, padded);
    }
}
