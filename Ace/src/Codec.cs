/*
 * Maps a field's integer kind to one of two shared codecs, 0 for unsigned and 1 for signed, and
 * supplies the bit-width helpers they use. Each helper accepts only 1..64 bits and throws
 * InternalErrorException otherwise, so a bad width fails before any shift.
 */
using Ace;

internal abstract partial class Codec
{
    private int kind;

    internal abstract long GetMaxValue(int bitCount);

    internal abstract long GetMinValue(int bitCount);

    internal abstract long Clamp(int bitCount, long value);

    internal abstract long Encode(int bitCount, long value);

    private Codec(int kind)
    {
        this.kind = kind;
    }

    private static readonly Codec unsignedCodec = new Codec.UnsignedCodec();

    private static readonly Codec signedCodec = new Codec.SignedCodec();

    /// <summary>
    /// Any kind other than 0 or 1 throws.
    /// </summary>
    internal static Codec ForKind(int kind)
    {
        if (kind == Codec.unsignedCodec.kind)
        {
            return Codec.unsignedCodec;
        }
        if (kind == Codec.signedCodec.kind)
        {
            return Codec.signedCodec;
        }
        throw new InternalErrorException(9569809);
    }

    private static long GetSignedMax(int bitCount)
    {
        if (bitCount <= 0 || bitCount > 64)
        {
            throw new InternalErrorException(9569809);
        }
        // Example: 8 bits gives (1 << 7) - 1 = 127.
        return (1L << bitCount - 1) - 1L;
    }

    private static long GetMask(int bitCount)
    {
        if (bitCount <= 0 || bitCount > 64)
        {
            throw new InternalErrorException(9569811);
        }
        // The shift keeps the low bitCount bits set; for example, 12 bits gives ulong.MaxValue >>
        // 52 = 0xFFF, and 64 bits keeps them all.
        return (long)(ulong.MaxValue >> 64 - bitCount);
    }

    private static long GetSignBit(int bitCount)
    {
        if (bitCount <= 0 || bitCount > 64)
        {
            throw new InternalErrorException(9569811);
        }
        return 1L << bitCount - 1;
    }

    private static bool IsNegative(int bitCount, long value)
    {
        if (bitCount <= 0 || bitCount > 64)
        {
            throw new InternalErrorException(9569810);
        }
        // Tests the top bit of a bitCount-wide value; for example, 0x80 counts as negative at 8
        // bits.
        return (value & 1L << bitCount - 1) != 0L;
    }

    private sealed partial class UnsignedCodec : Codec
    {
        internal UnsignedCodec() : base(0) { }
    }

    private sealed partial class SignedCodec : Codec
    {
        internal SignedCodec() : base(1) { }
    }
}
