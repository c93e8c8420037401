/// <summary>
/// Reads seven consecutive Int32 values: a flags word, then the row counts for the type, field,
/// method, parameter, property and event tables, in that order.
/// </summary>
internal sealed class TableHeader2
{
    internal readonly int typeRows;
    internal readonly int fieldRows;
    internal readonly int methodRows;
    internal readonly int parameterRows;
    internal readonly int propertyRows;
    internal readonly int eventRows;
    readonly int flags;

    internal TableHeader2(ByteStreamReader reader)
    {
        flags = reader.ReadInt32();
        typeRows = reader.ReadInt32();
        fieldRows = reader.ReadInt32();
        methodRows = reader.ReadInt32();
        parameterRows = reader.ReadInt32();
        propertyRows = reader.ReadInt32();
        eventRows = reader.ReadInt32();
    }

    internal bool HasWideIndexes()
    {
        // Bit 0 of the flags word selects wide indexes.
        return (flags & 1) != 0;
    }
}
