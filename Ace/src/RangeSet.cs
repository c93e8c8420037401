using System.Globalization;
using System.Text;

/// <summary>
/// The values an integer column takes: count, then (minimum, maximum, condition row) ranges in
/// ascending order. A value's range gives the condition under which it is valid.
/// </summary>
internal struct RangeSet : IFieldAccessor
{
    private readonly int position;

    internal RangeSet(ByteReader reader)
    {
        this.position = reader.GetPosition();
    }

    public void Populate(BinaryIndex index, AttributeMap attributes)
    {
        StringBuilder text = new StringBuilder();
        ByteReader reader = index.GetRow(this.position);
        for (int count = reader.ReadInt32(), i = 0; i < count; i++)
        {
            decimal minimum = reader.ReadBounded(long.MinValue, ulong.MaxValue);
            decimal maximum = reader.ReadBounded(long.MinValue, ulong.MaxValue);
            reader.ReadLength(true);
            if (i > 0)
            {
                text.Append(',');
            }
            text.Append(minimum.ToString(CultureInfo.InvariantCulture)).Append(':').Append(maximum.ToString(CultureInfo.InvariantCulture));
        }
        attributes.WithTarget(text.ToString());
    }

    public string GetName(BinaryIndex index)
    {
        return StringTable.Get(868783943);
    }

    public int GetIndex(BinaryIndex index)
    {
        return 0;
    }

    /// <summary>The condition row of the range that holds value (0 = always), -1 when none does.</summary>
    internal int FindRangeIndex(BinaryIndex index, decimal value)
    {
        ByteReader reader = index.GetRow(this.position);
        for (int count = reader.ReadInt32(), i = 0; i < count; i++)
        {
            decimal minimum = reader.ReadBounded(long.MinValue, ulong.MaxValue);
            decimal maximum = reader.ReadBounded(long.MinValue, ulong.MaxValue);
            int condition = reader.ReadLength(true);
            if (value < minimum)
            {
                break;
            }
            if (value <= maximum)
            {
                return condition;
            }
        }
        return -1;
    }
}
