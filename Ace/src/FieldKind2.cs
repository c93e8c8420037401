/// <summary>
/// The type code that opens a field's type record in the table driver; TableReader.CreateAccessor
/// picks the value accessor by it.
/// </summary>
internal enum FieldKind2
{
    Range = 0,
    PackedInteger = 1,
    Boolean = 2,
    NibbleString = 3,
    TrimmedBytes = 4,
    Enumeration = 5,
    IPv4 = 6,
    Framed = 7,
    Ranged = 8,
    BoundedBytes = 9,
    Scalar = 10,
    Binary = 11,
    SignedRanged = 12,
    DateTime = 13,
    Reference = 14,
    Bytes = 15,
    Decimal = 16,
    Text = 17,
}
