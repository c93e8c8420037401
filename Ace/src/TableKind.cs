/// <summary>The slots of the structured driver's object index (BinaryIndex.GetAccessor), from 1.</summary>
internal enum TableKind
{
    Name = 1,
    Strings = 2,
    NameCount = 3,
    ValueCount = 4,
}
