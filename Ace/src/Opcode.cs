/// <summary>
/// The instructions of a table driver expression (BitRecord.Evaluate), one varint each.
/// </summary>
internal enum Opcode
{
    Stop = 0,
    Offset = 1,
    Long = 2,
    Size = 3,
    PropertyCount = 4,
    BNot = 5,
    LOr = 6,
    LAnd = 7,
    EQ = 8,
    NE = 9,
    LE = 10,
    GE = 11,
    LT = 12,
    GT = 13,
    Plus = 14,
    TOff = 15,
}
