using System.Collections.Generic;

partial class RangeProperty
{
    sealed partial class Range
    {
        /// <summary>Puts the ranges in ascending order (start, then end).</summary>
        internal static void Sort(List<Range> ranges)
        {
            ranges.Sort();
        }
    }
}

partial class RangeProperty
{
    /// <summary>Whether a raw value is the default or has a name in the name table.</summary>
    protected bool HasName(long raw)
    {
        if (MatchesDefault(raw))
        {
            return true;
        }
        if (nameTableOffset == 0)
        {
            return false;
        }
        var header = new MessageHeader(store.ReadRecord(nameTableOffset));
        return store.LookupLongKey(header.FirstValue, header.ThirdValue, raw) != 0;
    }
}
