using Ace;

internal struct RecordHeader2 {
    internal readonly long id;
    internal readonly long size;
    internal readonly long checksum;

    internal RecordHeader2(ByteStreamReader reader) {
        this.id = reader.ReadInt64();
        this.size = reader.ReadInt64();
        this.checksum = reader.ReadInt64();
    }
}
