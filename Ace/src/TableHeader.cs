/// <summary>
/// Reads seven 32-bit fields in fixed order: id, flags, a kind code converted through
/// ResultCode.FromCode, then the definition, entry list, condition and trigger references.
/// IsFlagSet tests only the lowest flag bit.
/// </summary>
internal sealed class TableHeader
{
    internal readonly int Id;

    internal readonly ResultCode Kind;

    internal readonly int DefinitionRef;

    internal readonly int EntryListRef;

    internal readonly int ConditionRef;

    internal readonly int TriggerRef;

    private readonly int flags;

    internal TableHeader(ByteStreamReader reader)
    {
        this.Id = reader.ReadInt32();
        this.flags = reader.ReadInt32();
        this.Kind = ResultCode.FromCode(reader.ReadInt32());
        this.DefinitionRef = reader.ReadInt32();
        this.EntryListRef = reader.ReadInt32();
        this.ConditionRef = reader.ReadInt32();
        this.TriggerRef = reader.ReadInt32();
    }

    internal bool IsFlagSet()
    {
        return (this.flags & 1) != 0;
    }
}
