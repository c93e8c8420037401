using Ace;

/// <summary>
/// An enumeration: a Range field (same type record) whose every value other than the default must
/// have a name in its name table.
/// </summary>
internal sealed class EnumField : RangeProperty
{
    internal EnumField(TableReader table, BitRecord record, ByteStreamReader reader)
        : base(table, record, reader)
    {
    }

    internal override PropertyStatus GetStatus(ByteStreamReader reader, int index)
    {
        PropertyStatus status = base.GetStatus(reader.Clone(), index);
        if (status == PropertyStatus.Ok && !HasName(ReadBits(reader, index)))
        {
            return PropertyStatus.Invalid;
        }
        return status;
    }
}
