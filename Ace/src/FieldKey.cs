/// <summary>A named value of a key table: the value, its name's string row and its condition row.</summary>
internal struct FieldKey
{
    private readonly ulong number;
    private readonly int wireType;
    private readonly int offset;

    internal FieldKey(ByteReader reader)
    {
        this.number = decimal.ToUInt64(reader.ReadBounded(decimal.Zero, ulong.MaxValue));
        this.wireType = reader.ReadLength(false);
        this.offset = reader.ReadLength(true);
    }

    internal ulong GetNumber()
    {
        return this.number;
    }

    internal int GetWireType()
    {
        return this.wireType;
    }

    internal int GetOffset()
    {
        return this.offset;
    }
}
