/*
 * The two integer codecs of a ranged field. Their callers (RangedProperty) take GetMaxValue as the
 * lowest value a field of bitCount bits holds and GetMinValue as the highest; Clamp turns the raw
 * bits read into the value, Encode turns a value into the raw bits to write.
 */
internal abstract partial class Codec
{
    private static long Truncate(int bitCount, long value)
    {
        return bitCount == 64 ? value : value & GetMask(bitCount);
    }

    private sealed partial class UnsignedCodec
    {
        internal override long GetMaxValue(int bitCount)
        {
            return 0L;
        }

        internal override long GetMinValue(int bitCount)
        {
            return bitCount == 64 ? long.MaxValue : GetMask(bitCount);
        }

        internal override long Clamp(int bitCount, long value)
        {
            return Truncate(bitCount, value);
        }

        internal override long Encode(int bitCount, long value)
        {
            return Truncate(bitCount, value);
        }
    }

    private sealed partial class SignedCodec
    {
        internal override long GetMaxValue(int bitCount)
        {
            return -GetSignedMax(bitCount) - 1L;
        }

        internal override long GetMinValue(int bitCount)
        {
            return GetSignedMax(bitCount);
        }

        internal override long Clamp(int bitCount, long value)
        {
            if (bitCount == 64)
            {
                return value;
            }
            return IsNegative(bitCount, value) ? value | ~GetMask(bitCount) : value & GetMask(bitCount);
        }

        internal override long Encode(int bitCount, long value)
        {
            return Truncate(bitCount, value);
        }
    }
}
