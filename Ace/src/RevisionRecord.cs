/// <summary>
/// The revision record of a table driver: two revision numbers and a timestamp, read as varints.
/// </summary>
internal struct RevisionRecord
{
    internal readonly int firstRevision;
    internal readonly int secondRevision;
    internal readonly long timestamp;

    internal RevisionRecord(ByteStreamReader reader)
    {
        this.firstRevision = reader.ReadInt32();
        this.secondRevision = reader.ReadInt32();
        this.timestamp = reader.ReadInt64();
    }
}
