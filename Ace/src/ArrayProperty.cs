/*
 * Holds a fixed-capacity array of field values whose element type and capacity come from a
 * descriptor row of the driver. The capacity is set once in the constructor, and Reset and Load
 * fill every slot. Save, IsInitialized and the aggregates use only the first GetElementCount()
 * elements, a count that the descriptor resolves against the schema. Field reads and writes go to
 * one element with index 0 inside it. Type queries use the first element, or a freshly created one
 * when the array is empty.
 */
using System;
using System.IO;
using Ace;

internal sealed class ArrayProperty : FieldValue {
    private readonly FieldValue[] elements;

    /// <summary>
    /// The descriptor pair gives the capacity, resolved against the driver; Count() of the same
    /// pair is the element type id that Reset and Load pass to FieldValue.
    /// </summary>
    internal ArrayProperty(MessageFactory2 source, int index) : base(source, index) {
        ByteReader descriptor = source.GetDriver().GetRow(index);
        IntPairValue elementInfo = new IntPairValue(descriptor);
        this.elements = new FieldValue[elementInfo.ResolveFromContext(source.GetDriver())];
    }

    internal override void Reset() {
        IntPairValue elementInfo = new IntPairValue(this.GetDescriptor());
        MessageFactory2 source = this.GetSchema();
        int elementType = elementInfo.Count();
        for (int i = 0; i < this.elements.Length; i++) {
            this.elements[i] = FieldValue.Create(source, elementType);
        }
    }

    internal override void Load(Stream stream) {
        IntPairValue elementInfo = new IntPairValue(this.GetDescriptor());
        // The stored count is a variable-length decimal limited to 0..long.MaxValue, and a count
        // above the capacity is rejected before any element is read.
        long count = decimal.ToInt64(FieldValue.ReadVarDecimal(stream, decimal.Zero, new decimal(long.MaxValue)));
        if (count > this.elements.Length) {
            throw new Ace.InternalErrorException(12780034);
        }
        for (int i = 0; i < count; i++) {
            this.elements[i] = FieldValue.CreateFrom(this.GetSchema(), elementInfo.Count(), stream);
        }
        // Slots past the stored count get default elements, so every slot is non-null after a
        // load; capacity 4 with a stored count of 1 reads one element and creates three.
        for (long index = count; index < this.elements.Length; index++) {
            this.elements[index] = FieldValue.Create(this.GetSchema(), elementInfo.Count());
        }
    }

    internal override void Save(Stream stream) {
        // Writes the resolved count rather than the capacity, so a later Load reads this many
        // elements and defaults the rest.
        int count = this.GetElementCount();
        FieldValue.WriteVarDecimal(stream, count);
        for (int i = 0; i < count; i++) {
            this.elements[i].Save(stream);
        }
    }

    internal override bool HasField(int field) {
        return field == 0;
    }

    internal override bool HasValueAt(int field, int index) {
        return index >= 0 && index < this.elements.Length;
    }

    internal override bool MatchesValue(int field, object type) {
        // The first element serves as the type sample; an empty array builds a throwaway element
        // of the element type instead.
        return ((this.elements.Length != 0 ? this.elements[0] : FieldValue.Create(this.GetSchema(), new IntPairValue(this.GetDescriptor()).Count()))).MatchesValue(field, type);
    }

    internal override object GetValue(int field, int index) {
        // The index picks the array element, and inside it the field is read at index 0.
        return this.elements[index].GetValue(field, 0);
    }

    internal override void SetValue(int field, int index, object value) {
        this.elements[index].SetValue(field, 0, value);
    }

    internal override bool TryReadRef(int field, object type, ref object value) {
        return ((this.elements.Length != 0 ? this.elements[0] : FieldValue.Create(this.GetSchema(), new IntPairValue(this.GetDescriptor()).Count()))).TryReadRef(field, type, ref value);
    }

    internal override bool TryFetch(int field, ref object value) {
        return ((this.elements.Length != 0 ? this.elements[0] : FieldValue.Create(this.GetSchema(), new IntPairValue(this.GetDescriptor()).Count()))).TryFetch(field, ref value);
    }

    internal override int GetFieldType(int field) {
        throw new Ace.InternalErrorException(12780804);
    }

    internal override bool IsInitialized() {
        int count = this.GetElementCount();
        // An empty array counts as not initialized.
        if (count == 0) {
            return false;
        }
        for (int i = 0; i < count; i++) {
            if (!this.CheckInitialized(0, i)) {
                return false;
            }
        }
        return true;
    }

    internal override bool CheckInitialized(int field, int index) {
        return this.elements[index].IsInitialized();
    }

    internal override decimal ComputeSize(ColumnType type, ByteReader reader) {
        switch (type) {
        case ColumnType.Element:
            return this.elements[0].ComputeSize(ColumnType.Element, reader);
        case ColumnType.ElementAt:
            // The element index comes from the reader and must lie in 0..Length-1; with an empty
            // array no index passes and ReadBounded throws.
            int elementIndex = decimal.ToInt32(reader.ReadBounded(decimal.Zero, this.elements.Length - 1));
            return this.elements[elementIndex].ComputeSize(ColumnType.Element, reader);
        case ColumnType.SizeAt:
            int sizeIndex = decimal.ToInt32(reader.ReadBounded(decimal.Zero, this.elements.Length - 1));
            // After the index, the reader gives the field number whose size is taken from that
            // element.
            return this.elements[sizeIndex].ComputeFieldSize(reader.ReadLength(false));
        case ColumnType.All:
        case ColumnType.Any:
        case ColumnType.Count:
        case ColumnType.Min:
        case ColumnType.Max:
            return this.Aggregate(type, reader);
        }
        throw new Ace.InternalErrorException(12784384);
    }

    private int GetElementCount() {
        return new IntPairValue(this.GetDescriptor()).ResolveFromSource(this.GetSchema());
    }

    /// <summary>
    /// Reads the field number, then combines each resolved element's ComputeFieldSize for it: sizes
    /// 3, 0, 5 give All 0, Any 1, Count 2, Min 0 and Max 5, and no elements give 0 for every type.
    /// </summary>
    private decimal Aggregate(ColumnType type, ByteReader reader) {
        int field = reader.ReadLength(false);
        int count = this.GetElementCount();
        if (count == 0) {
            return decimal.Zero;
        }
        switch (type) {
        case ColumnType.All:
            for (int i = 0; i < count; i++) {
                if (this.elements[i].ComputeFieldSize(field) == decimal.Zero) {
                    return decimal.Zero;
                }
            }
            return decimal.One;
        case ColumnType.Any:
            for (int i = 0; i < count; i++) {
                if (this.elements[i].ComputeFieldSize(field) != decimal.Zero) {
                    return decimal.One;
                }
            }
            return decimal.Zero;
        case ColumnType.Count: {
                int nonZero = 0;
                for (int i = 0; i < count; i++) {
                    if (this.elements[i].ComputeFieldSize(field) != decimal.Zero) {
                        nonZero++;
                    }
                }
                return nonZero;
            }
        case ColumnType.Min: {
                // Seeding from element 0 relies on the zero-count return above.
                long minimum = this.elements[0].ComputeFieldSize(field);
                for (int i = 1; i < count; i++) {
                    long current = this.elements[i].ComputeFieldSize(field);
                    if (current < minimum) {
                        minimum = current;
                    }
                }
                return minimum;
            }
        case ColumnType.Max: {
                long maximum = this.elements[0].ComputeFieldSize(field);
                for (int i = 1; i < count; i++) {
                    long current = this.elements[i].ComputeFieldSize(field);
                    if (current > maximum) {
                        maximum = current;
                    }
                }
                return maximum;
            }
        }
        throw new Ace.InternalErrorException(12784643);
    }
}
