/*
 * The digit sets of a nibble string (NibbleStringCodec), one nibble a digit: 0 and 4 hexadecimal
 * (upper and lower case), 1 decimal, 2 dial digits (0-9, A = '*', B = '#'), 3 dial digits with the
 * four tone letters (C-F = 'A'-'D'). ToDigit gives '\0' for a nibble outside the set, FromDigit -1
 * for a character outside it.
 */
internal abstract partial class EncodingKind
{
    private const string DialDigits = "0123456789*#ABCD";

    private sealed partial class ZeroType
    {
        internal override char ToDigit(int value)
        {
            return char.ToUpperInvariant(BitOperations.ToDigitChar(value, 16));
        }

        internal override int FromDigit(char digit)
        {
            return BitOperations.ToDigitValue(digit, 16);
        }
    }

    private sealed partial class FourByteType
    {
        internal override char ToDigit(int value)
        {
            return BitOperations.ToDigitChar(value, 16);
        }

        internal override int FromDigit(char digit)
        {
            return BitOperations.ToDigitValue(digit, 16);
        }
    }

    private sealed partial class OneByteType
    {
        internal override char ToDigit(int value)
        {
            return BitOperations.ToDigitChar(value, 10);
        }

        internal override int FromDigit(char digit)
        {
            return BitOperations.ToDigitValue(digit, 10);
        }
    }

    private sealed partial class TwoByteType
    {
        internal override char ToDigit(int value)
        {
            return value >= 0 && value < 12 ? DialDigits[value] : '\0';
        }

        internal override int FromDigit(char digit)
        {
            int value = DialDigits.IndexOf(digit);
            return value < 12 ? value : -1;
        }
    }

    private sealed partial class ThreeByteType
    {
        internal override char ToDigit(int value)
        {
            return value >= 0 && value < 16 ? DialDigits[value] : '\0';
        }

        internal override int FromDigit(char digit)
        {
            return DialDigits.IndexOf(char.ToUpperInvariant(digit));
        }
    }
}
