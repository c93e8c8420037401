/*
 * Keeps one string field: Load and Save move it through a stream as a variable-length byte count
 * followed by its UTF-8 bytes. IsInitialized and ComputeSize check the value against a size limit
 * and against regular expressions taken from the schema. Reset sets an empty string, so a Save
 * straight after Reset writes a zero length and no bytes.
 */
using System.IO;
using System.Text;
using Ace;

internal sealed class StringProperty : FieldValue {
    private string value;

    internal StringProperty(MessageFactory2 source, int index) : base(source, index) {
    }

    internal override void Reset() {
        this.value = string.Empty;
    }

    internal override void Load(Stream stream) {
        // ReadVarDecimal is given zero and int.MaxValue as its range, which keeps the Int32
        // conversion in bounds. A length of zero or less leaves the value empty and reads no
        // further bytes.
        int length = decimal.ToInt32(FieldValue.ReadVarDecimal(stream, decimal.Zero, new decimal(int.MaxValue)));
        if (length <= 0) {
            this.value = string.Empty;
            return;
        }
        byte[] bytes = new byte[length];
        FieldValue.ReadExactly(stream, bytes, 0, bytes.Length);
        try {
            this.value = Encoding.UTF8.GetString(bytes);
        }
        catch (DecoderFallbackException exception) {
            // Decoding failures are reported as an internal error, with the decoder's exception
            // kept as the inner exception.
            throw new Ace.InternalErrorException(12723976, exception);
        }
    }

    internal override void Save(Stream stream) {
        byte[] bytes = Encoding.UTF8.GetBytes(this.value);
        // The length is written even when it is zero, so Load reads that zero and stops.
        FieldValue.WriteVarDecimal(stream, bytes.Length);
        if (bytes.Length != 0) {
            FieldValue.WriteBytes(stream, bytes, 0, bytes.Length);
        }
    }

    internal override bool HasField(int field) {
        return field == 0;
    }

    internal override bool HasValueAt(int field, int index) {
        // Only index 0 exists, whatever field is asked for.
        return index == 0;
    }

    internal override bool MatchesValue(int field, object type) {
        return type == null || type == typeof(string);
    }

    internal override object GetValue(int field, int index) {
        return this.value;
    }

    internal override void SetValue(int field, int index, object value) {
        this.value = (string)value;
    }

    internal override bool TryReadRef(int field, object type, ref object value) {
        return type == null || type == typeof(string);
    }

    internal override bool TryFetch(int field, ref object value) {
        return value is string;
    }

    internal override int GetFieldType(int field) {
        throw new Ace.InternalErrorException(12780809);
    }

    internal override bool IsInitialized() {
        if (this.value == null) {
            return false;
        }
        // The limit is a UTF-8 byte count, not a character count: with a limit of 1, a
        // one-character string of two UTF-8 bytes is not initialized. A limit of zero always
        // fails.
        FieldCursor cursor = new FieldCursor(this.GetDescriptor());
        int maximumLength = cursor.ComputeSize(this.GetSchema());
        if (maximumLength == 0) {
            return false;
        }
        return Encoding.UTF8.GetByteCount(this.value) <= maximumLength;
    }

    internal override bool CheckInitialized(int field, int index) {
        return this.IsInitialized();
    }

    internal override decimal ComputeSize(ColumnType type, ByteReader reader) {
        switch (type) {
        case ColumnType.Size:
            return this.ComputeFieldSize(reader.ReadLength(false));
        case ColumnType.Matches: {
                if (this.value == null) {
                    return 0m;
                }
                // The match must cover the whole string. For example, with pattern \d+ the value
                // "12a" matches only "12", whose length 2 differs from 3, so the result is 0.
                System.Text.RegularExpressions.Match match = this.GetSchema().GetDriver().GetRegex(reader.ReadLength(false)).Match(this.value);
                if (!match.Success) {
                    return 0m;
                }
                if (match.Length != this.value.Length) {
                    return 0m;
                }
                return 1m;
            }
        }
        throw new Ace.InternalErrorException(12784390);
    }
}
