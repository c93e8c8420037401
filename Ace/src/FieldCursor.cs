/*
 * Keeps the reader's position from construction so ComputeSize can later pick a size at that row
 * from the factory's properties; the accessor members return fixed values and fill nothing.
 */
using Ace;

internal struct FieldCursor : IFieldAccessor {
    private readonly int position;

    internal FieldCursor(ByteReader reader) {
        this.position = reader.GetPosition();
    }

    public void Populate(BinaryIndex index, AttributeMap attributes) {
    }

    public string GetName(BinaryIndex index) {
        return StringTable.Get(868782175);
    }

    public int GetIndex(BinaryIndex index) {
        return 0;
    }

    internal int ComputeSize(MessageFactory2 source) {
        return FieldDepth.ComputeMaxDepth(source, this.position);
    }
}
