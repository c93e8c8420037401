/// <summary>
/// An array column (or an alias): the element type's column row, then the element counts as
/// FieldDepth pairs: the most the array holds, and the count the factory properties select.
/// </summary>
internal struct IntPairValue
{
    private readonly int elementType;
    private readonly ByteReader counts;

    internal IntPairValue(ByteReader reader)
    {
        this.elementType = reader.ReadLength(false);
        this.counts = reader;
    }

    internal int Count()
    {
        return this.elementType;
    }

    internal int ResolveFromContext(BinaryIndex index)
    {
        return this.counts == null ? 0 : FieldDepth.Maximum(this.counts.Clone());
    }

    internal int ResolveFromSource(MessageFactory2 source)
    {
        return this.counts == null ? 0 : FieldDepth.Select(this.counts.Clone(), source);
    }
}
