/*
 * Classifies a byte buffer by walking a decision table taken from the reader's field table. It
 * returns the position of the leaf stream that matches, or 0 when no leaf matches.
 */
using Ace;

internal sealed class ScanResult
{
    private readonly int value;

    private ScanResult(int value)
    {
        this.value = value;
    }

    internal static int FindValue(TableReader reader, byte[] data)
    {
        ScanResult result = ScanResult.Scan(reader.GetFieldTable(), data);
        if (result == null)
        {
            return 0;
        }
        return result.value;
    }

    /// <summary>
    /// Each node holds an optional mask list, an optional fallback with a tag, and entries made of
    /// key, target and tag. The key packs the masked bits of data low bits first, or is the data
    /// length when the node has no masks. Example: masks of 2 and 3 bits reading 0b10 and 0b101
    /// give the key 2 | 5 &lt;&lt; 2 = 22.
    /// </summary>
    private static ScanResult Scan(ByteStreamReader table, byte[] data)
    {
        while (table != null)
        {
            int bitCount = 0;
            long key = 0L;
            ByteStreamReader masks = table.ReadOptionalReader();
            ByteStreamReader fallback = table.ReadOptionalReader();
            int fallbackTag = (fallback != null) ? table.ReadInt32() : 0;
            if (masks != null)
            {
                int packed;
                while ((packed = masks.ReadInt32()) != 0)
                {
                    PackedFieldMask mask = new PackedFieldMask(packed);
                    if (mask.IsEmpty())
                    {
                        throw new InternalErrorException(9570816);
                    }
                    int offset = mask.GetSignedField();
                    if (offset < 0)
                    {
                        offset += data.Length;
                    }
                    // An offset outside the buffer abandons the key; with bitCount 0 the entries
                    // are not read, so only the fallback can apply.
                    if (offset < 0 || offset >= data.Length)
                    {
                        bitCount = 0;
                        break;
                    }
                    int bits = mask.GetValidIndex();
                    key |= (long)((data[offset] & bits) >> BitOperations.CountLeadingZeros(bits)) << bitCount;
                    bitCount += BitOperations.CountSetBits(bits);
                }
            }
            else
            {
                bitCount = -1;
                key = data.Length;
            }
            ByteStreamReader next = null;
            if (bitCount != 0)
            {
                int entryCount = table.ReadInt32();
                int entry = 0;
                while (entry < entryCount)
                {
                    long entryKey = table.ReadInt64();
                    ByteStreamReader target = table.ReadOptionalReader();
                    int tag = table.ReadInt32();
                    // Entries with smaller keys are skipped, and the scan stops at the first entry
                    // not below the key. An equal key with tag -2 continues into its target as the
                    // next node, and any other tag ends the scan with that target.
                    if (key >= entryKey)
                    {
                        if (key != entryKey)
                        {
                            entry++;
                            continue;
                        }
                        if (tag != -2)
                        {
                            return new ScanResult(target.GetPosition());
                        }
                        next = target;
                    }
                    break;
                }
            }
            // The fallback is used when no entry matched, with the same -2 rule for descending.
            if (next == null && fallback != null)
            {
                if (fallbackTag != -2)
                {
                    return new ScanResult(fallback.GetPosition());
                }
                next = fallback;
            }
            table = next;
        }
        return null;
    }
}
