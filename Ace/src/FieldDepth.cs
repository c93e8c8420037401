/// <summary>
/// A size that depends on the factory properties: a list of (condition row, size) pairs; the
/// first pair whose condition holds gives the size, 0 when none holds.
/// </summary>
internal static class FieldDepth
{
    internal static int ComputeMaxDepth(MessageFactory2 source, int position)
    {
        return Select(source.GetDriver().GetRow(position), source);
    }

    internal static int Select(ByteReader reader, MessageFactory2 source)
    {
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            int condition = reader.ReadLength(true);
            int size = reader.ReadInt32();
            if (source == null || source.HasProperty(condition))
            {
                return size;
            }
        }
        return 0;
    }

    internal static int Maximum(ByteReader reader)
    {
        int count = reader.ReadInt32();
        int maximum = 0;
        for (int i = 0; i < count; i++)
        {
            reader.ReadLength(true);
            maximum = System.Math.Max(maximum, reader.ReadInt32());
        }
        return maximum;
    }
}
