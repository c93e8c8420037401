/*
 * Treats a field as one digit group inside a stored long, found by dividing the stored value by
 * scale and taking the remainder modulo range.
 */
using Ace;

internal sealed class PackedIntegerField : RangeProperty {
    private readonly long scale;
    private readonly long range;

    internal PackedIntegerField(TableReader table, BitRecord record, ByteStreamReader reader) : base(table, record, reader) {
        this.scale = reader.ReadInt64();
        this.range = reader.ReadInt64();
    }

    protected override long ReadBits(ByteStreamReader reader, int index) {
        return this.ReadInt64(reader, index) / this.scale % this.range;
    }

    protected override void WriteBits(ByteStreamReader reader, int index, long value) {
        long stored = this.ReadInt64(reader.Clone(), index);
        long low = stored % this.scale;
        long high = stored / this.scale;
        // Example: scale 10, range 100 and stored 12345 read as 34. Writing 56 keeps the low 5 and
        // the upper 12, giving 12565.
        this.WriteInt64(reader, index, (high - high % this.range + value) * this.scale + low);
    }
}
