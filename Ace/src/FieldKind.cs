/// <summary>The kind of a column of the structured driver (ColumnDescriptor).</summary>
internal enum FieldKind
{
    Alias = 0,
    KeyTable = 1,
    Boolean = 2,
    String = 3,
    Integer = 4,
    Array = 5,
    Structure = 6,
    Union = 7,
}
