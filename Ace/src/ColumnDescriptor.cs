using System.Globalization;

/// <summary>
/// A column of the structured driver: its kind, the row of its data (the kind's own record) and,
/// for a structure, the code of the message type it holds.
/// </summary>
internal struct ColumnDescriptor
{
    private readonly FieldKind kind;
    private readonly int dataOffset;
    private readonly ulong dataLength;

    internal ColumnDescriptor(ByteReader reader)
    {
        this.kind = (FieldKind)reader.ReadInt32();
        this.dataOffset = reader.ReadLength(false);
        this.dataLength = decimal.ToUInt64(reader.ReadBounded(decimal.Zero, ulong.MaxValue));
    }

    internal FieldKind Kind()
    {
        return this.kind;
    }

    internal int DataOffset()
    {
        return this.dataOffset;
    }

    internal ulong DataLength()
    {
        return this.dataLength;
    }

    /// <summary>The column an alias stands for, or this one.</summary>
    internal ColumnDescriptor Resolve(BinaryIndex index)
    {
        ColumnDescriptor column = this;
        while (column.kind == FieldKind.Alias)
        {
            column = new ColumnDescriptor(index.GetRow(new IntPairValue(index.GetRow(column.dataOffset)).Count()));
        }
        return column;
    }

    internal IFieldAccessor CreateColumnReader(BinaryIndex index)
    {
        ColumnDescriptor column = Resolve(index);
        ByteReader data = index.GetRow(column.dataOffset);
        switch (column.kind)
        {
            case FieldKind.KeyTable:
                return new MultiPartKey(data);
            case FieldKind.Boolean:
                return new RecordKey(data);
            case FieldKind.String:
                return new FieldCursor(data);
            case FieldKind.Integer:
                return new RangeSet(data);
            case FieldKind.Array:
                return new SlotLocator(data);
            case FieldKind.Structure:
                return new RecordLocator(data);
            case FieldKind.Union:
                return new KeyIndex(data);
            default:
                throw new Ace.InternalErrorException(12846085);
        }
    }

    /// <summary>Describes the column at row in attributes: type name, highest index, flags row.</summary>
    internal static void WriteColumn(BinaryIndex index, AttributeMap attributes, int row, int flags)
    {
        IFieldAccessor accessor = new ColumnDescriptor(index.GetRow(row)).CreateColumnReader(index);
        attributes.WithKey(accessor.GetName(index));
        attributes.WithIndex(accessor.GetIndex(index));
        if (flags != 0)
        {
            attributes.WithFlags(flags.ToString(CultureInfo.InvariantCulture));
        }
        accessor.Populate(index, attributes);
    }

    /// <summary>The most elements the array whose data is at position holds.</summary>
    internal static int ReadColumnCount(BinaryIndex index, int position)
    {
        return new IntPairValue(index.GetRow(position)).ResolveFromContext(index);
    }

    /// <summary>The elements the array whose data is at position holds with the factory's properties.</summary>
    internal static int ReadColumnSize(MessageFactory2 factory, int position)
    {
        return new IntPairValue(factory.GetDriver().GetRow(position)).ResolveFromSource(factory);
    }
}
