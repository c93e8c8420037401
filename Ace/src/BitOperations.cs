/// <summary>
/// Counts bits in an int and converts single digits between the values 0–35 and the characters 0–9
/// and a–z.
/// </summary>
internal static class BitOperations {
    internal static int CountLeadingZeros(int value) {
        int bits = value;
        if (bits == 0) {
            return 32;
        }
        // The shifts move bits left, so this tests the low bits and counts trailing zeros. For 8,
        // the 16-, 8- and 4-bit shifts stay nonzero, giving 31-16-8-4=3, and the final term adds
        // nothing.
        int count = 31;
        int shifted = bits << 16;
        if (shifted != 0) {
            count -= 16;
            bits = shifted;
        }
        shifted = bits << 8;
        if (shifted != 0) {
            count -= 8;
            bits = shifted;
        }
        shifted = bits << 4;
        if (shifted != 0) {
            count -= 4;
            bits = shifted;
        }
        shifted = bits << 2;
        if (shifted != 0) {
            count -= 2;
            bits = shifted;
        }
        return count - (int)((uint)(bits << 1) >> 31);
    }

    internal static int CountSetBits(int value) {
        unchecked {
            uint bits = (uint)value;
            // Sums bits pairwise, then per nibble and per byte. The total is at most 32, so six
            // bits hold it.
            bits = bits - (bits >> 1 & 0x55555555);
            bits = (bits & 0x33333333) + (bits >> 2 & 0x33333333);
            bits = bits + (bits >> 4) & 0xf0f0f0f;
            bits = bits + (bits >> 8);
            bits = bits + (bits >> 16);
            return (int)(bits & 0x3f);
        }
    }

    internal static char ToDigitChar(int digit, int radix) {
        if (digit >= radix || digit < 0) {
            return '\0';
        }
        if (radix < 2 || radix > 36) {
            return '\0';
        }
        if (digit >= 10) {
            // 87 is 'a' minus 10, so 11 maps to 'b'; letters come out lowercase.
            return (char)((uint)(87 + digit));
        }
        return (char)((uint)(48 + digit));
    }

    internal static int ToDigitValue(char digit, int radix) {
        if (digit >= '0' && digit <= '9') {
            digit = (char)((uint)(digit - 48));
        }
        else if (digit >= 'A' && digit <= 'Z') {
            // Uppercase and lowercase letters give the same value, so 'F' and 'f' are both 15. The
            // method returns -1 when the value reaches the radix.
            digit = (char)((uint)(digit - 55));
        }
        else if (digit >= 'a' && digit <= 'z') {
            digit = (char)((uint)(digit - 87));
        }
        else {
            return -1;
        }
        if (digit >= radix) {
            return -1;
        }
        return digit;
    }
}
