/*
 * Gives the two IPropertyCodec implementations their behaviour. Each names its format, type and
 * key, converts whole numbers to and from a byte array of the field's length, and passes raw bytes
 * through as copies. Encoding fills from the last byte toward the first, so the array length fixes
 * the range of numbers that fit.
 */
using System;

/*
 * The two codecs of a Bytes/Decimal field (type record: codec version). Version 1 stores an
 * unsigned big-endian binary number over the field's bytes; version 2 stores it as packed BCD, two
 * decimal digits a byte, most significant first. DecodeInt32 gives -1 for bytes that hold no value
 * an Int32 can take.
 */
internal abstract partial class TypedPropertyStore
{
    private sealed partial class VersionOneStrategy
    {
        public string GetFormatName()
        {
            return "binary";
        }

        public string GetTypeName()
        {
            return "unsigned";
        }

        public string GetKeyName()
        {
            return "1";
        }

        public int DecodeInt32(byte[] bytes)
        {
            decimal value = DecodeDecimal(bytes);
            // Binary values are never negative, so only the upper bound is checked: FF FF FF FF
            // decodes to 4294967295, which is above int.MaxValue, giving -1.
            return value > int.MaxValue ? -1 : (int)value;
        }

        public void EncodeInto(byte[] bytes, int value, BitRecord record)
        {
            // The BitRecord is not used. Negative ints are rejected by EncodeDecimal.
            EncodeDecimal(bytes, value);
        }

        public decimal DecodeDecimal(byte[] bytes)
        {
            decimal value = 0m;
            foreach (byte b in bytes)
            {
                // Big-endian accumulation: 01 02 gives 1 × 256 + 2 = 258, and an empty array gives
                // 0.
                value = value * 256m + b;
            }
            return value;
        }

        public void EncodeDecimal(byte[] bytes, decimal value)
        {
            // Negative and fractional values are rejected before any byte is written.
            if (value < 0m || value != decimal.Truncate(value))
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, ExceptionMessages.GetText25());
            }
            // 258 written into two bytes gives 01 02. Written into one byte, it leaves 1 over,
            // which the check below rejects.
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                bytes[i] = (byte)(value % 256m);
                value = decimal.Truncate(value / 256m);
            }
            // Anything left over means the number needs more bytes than the array holds. By this
            // point the array has already been overwritten.
            if (value != 0m)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, ExceptionMessages.GetText25());
            }
        }

        public byte[] DecodeBytes(byte[] bytes)
        {
            // Clone returns a new array, so a caller can change the result without touching the
            // bytes it passed in.
            return (byte[])bytes.Clone();
        }

        public byte[] EncodeValue(byte[] bytes, BitRecord record)
        {
            return (byte[])bytes.Clone();
        }
    }

    private sealed partial class VersionTwoStrategy
    {
        public string GetFormatName()
        {
            return "bcd";
        }

        public string GetTypeName()
        {
            return "decimal";
        }

        public string GetKeyName()
        {
            return "2";
        }

        public int DecodeInt32(byte[] bytes)
        {
            decimal value;
            // Bytes that TryDecode rejects, or a value above int.MaxValue, give -1; 12 34 decodes
            // to 1234.
            if (!TryDecode(bytes, out value) || value > int.MaxValue)
            {
                return -1;
            }
            return (int)value;
        }

        public void EncodeInto(byte[] bytes, int value, BitRecord record)
        {
            EncodeDecimal(bytes, value);
        }

        public decimal DecodeDecimal(byte[] bytes)
        {
            decimal value;
            if (!TryDecode(bytes, out value))
            {
                throw new InvalidOperationException(ExceptionMessages.GetText21());
            }
            return value;
        }

        public void EncodeDecimal(byte[] bytes, decimal value)
        {
            // Because Minimum is zero and Maximum is decimal.MaxValue, this check rejects only
            // negatives and fractions. The real limit is the array length, which is checked after
            // the loop.
            if (value < Minimum || value > Maximum || value != decimal.Truncate(value))
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, ExceptionMessages.GetText25());
            }
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                // Each byte takes two decimal digits, with the lower digit in the low nibble. So
                // 1234 into two bytes gives 12 34, and into three bytes gives 00 12 34.
                int low = (int)(value % 10m);
                value = decimal.Truncate(value / 10m);
                int high = (int)(value % 10m);
                value = decimal.Truncate(value / 10m);
                bytes[i] = (byte)((high << 4) | low);
            }
            // A remainder means the value has more than twice as many digits as there are bytes.
            // The array is already overwritten when this throws.
            if (value != 0m)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, ExceptionMessages.GetText25());
            }
        }

        public byte[] DecodeBytes(byte[] bytes)
        {
            return (byte[])bytes.Clone();
        }

        public byte[] EncodeValue(byte[] bytes, BitRecord record)
        {
            return (byte[])bytes.Clone();
        }

        private static bool TryDecode(byte[] bytes, out decimal value)
        {
            value = 0m;
            foreach (byte b in bytes)
            {
                int high = b >> 4;
                int low = b & 0x0F;
                // The 14-byte limit keeps values to 28 digits, below decimal.MaxValue (about 7.9 ×
                // 10^28), so the accumulation cannot overflow. An empty array skips the loop and
                // decodes to 0.
                if (high > 9 || low > 9 || bytes.Length > 14)
                {
                    return false;
                }
                // Byte 0x47 adds the digits 4 and 7, so 01 47 gives 1 × 100 + 47 = 147.
                value = value * 100m + high * 10 + low;
            }
            return true;
        }
    }
}
