/*
 * The overflow tests of ByteReader.ReadBounded: before the value is shifted by one more 7-bit
 * group, whether value x 128 + 127 (or value x 128 for a negative value) would leave decimal's range.
 */
internal sealed partial class ByteReader
{
    private sealed partial class PredicateCache
    {
        public bool TestContinuation(decimal value)
        {
            return value > (decimal.MaxValue - 127m) / 128m;
        }

        public bool TestSigned(decimal value)
        {
            return value < decimal.MinValue / 128m;
        }
    }
}
