/*
 * Serves as the base for record fields whose bytes a subclass turns into a status or a value. The
 * constructor reads a codec version from the stream and picks the matching IPropertyCodec.
 * GetStatus, GetValue and SetValue fetch the field's bytes and pass them to the abstract
 * ReadStatus, ReadValue and WriteValue.
 */
using Ace;

internal abstract partial class TypedPropertyStore : RecordAccessorBase {
    protected readonly IPropertyCodec codec;

    internal TypedPropertyStore(TableReader table, BitRecord record, ByteStreamReader reader) : base(table, record) {
        // The version int is taken from the stream during construction, so the reader must be
        // positioned on it. Any value other than 1 or 2 stops construction with an internal error.
        switch (reader.ReadInt32()) {
        case 1:
            this.codec = new VersionOneStrategy();
            break;
        case 2:
            this.codec = new VersionTwoStrategy();
            break;
        default:
            throw new Ace.InternalErrorException(210688);
        }
    }

    internal override Ace.PropertyStatus GetStatus(ByteStreamReader reader, int index) {
        // A GetOffset of -1 marks a field with no place; it is reported as Disabled without
        // reading any bytes.
        if (this.GetOffset(reader.Clone()) != -1) {
            return this.ReadStatus(this.ReadBytes(reader, index));
        }
        return Ace.PropertyStatus.Disabled;
    }

    internal override object GetValue(ByteStreamReader reader, int index, object defaultValue) {
        byte[] bytes = this.ReadBytes(reader, index);
        return this.ReadValue(bytes, defaultValue);
    }

    internal override void SetValue(ByteStreamReader reader, int index, object value) {
        // The current bytes are read through a clone of the reader, and the original reader is
        // used for WriteBytes. WriteValue must change this array in place, because the same array
        // is what gets written back.
        byte[] bytes = this.ReadBytes(reader.Clone(), index);
        this.WriteValue(bytes, value);
        this.WriteBytes(reader, index, bytes);
    }

    protected abstract Ace.PropertyStatus ReadStatus(byte[] bytes);

    protected abstract object ReadValue(byte[] bytes, object defaultValue);

    protected abstract void WriteValue(byte[] bytes, object value);

    protected interface IPropertyCodec {
        string GetFormatName();

        string GetTypeName();

        string GetKeyName();

        int DecodeInt32(byte[] bytes);

        void EncodeInto(byte[] bytes, int value, BitRecord record);

        decimal DecodeDecimal(byte[] bytes);

        void EncodeDecimal(byte[] bytes, decimal value);

        byte[] DecodeBytes(byte[] bytes);

        byte[] EncodeValue(byte[] bytes, BitRecord record);
    }

    private sealed partial class VersionTwoStrategy : IPropertyCodec {
        private const decimal Minimum = 0m;

        /// <summary>
        /// This bound adds no limit beyond decimal's own; the field's byte count decides which
        /// values fit.
        /// </summary>
        private const decimal Maximum = decimal.MaxValue;

        public VersionTwoStrategy() {
        }
    }

    private sealed partial class VersionOneStrategy : IPropertyCodec {
        public VersionOneStrategy() {
        }
    }
}
