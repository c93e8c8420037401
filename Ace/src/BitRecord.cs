/*
 * Wraps a byte buffer laid out as a head, a run of equal-size rows and a tail, and reads and
 * writes named properties in it through bit masks and byte spans that come from records of the
 * factory's TableReader. A field mask addresses either the whole buffer (index 0, where negative
 * offsets count from the end) or one row (index 1 to the row count, where offsets are relative to
 * the row stride). A small stack machine evaluates stored expressions that gate property access,
 * decide status and drive triggers. Triggers write computed values back after SetValue, after
 * Resize, and after a ReplaceData that changes the size. The row count is derived from the buffer
 * length in the constructor and is changed afterwards only by Resize.
 */
using System;
using System.Globalization;
using System.IO;
using Ace;

internal sealed partial class BitRecord
{
    /// <summary>
    /// Supplies the TableReader for every lookup and the property buffer that expressions use as
    /// their root record.
    /// </summary>
    internal readonly MessageFactory Context;
    /// <summary>
    /// Zero means the record has no type: no header or layout is loaded, Validate returns false and
    /// CreateMessageInfo returns an empty info.
    /// </summary>
    private readonly int typeId;
    private readonly TableHeader header;
    /// <summary>
    /// Row geometry as the code uses it: FirstIndex is where rows start, SecondIndex is the row
    /// stride and ThirdIndex is the length after the rows. It stays null when typeId is zero or the
    /// definition's first int is zero.
    /// </summary>
    private readonly RecordHeader layout;
    /// <summary>
    /// Resize replaces this with a new array, and so does ReplaceData when the size changes.
    /// </summary>
    private byte[] data;
    private int recordCount;

    /// <summary>
    /// Loads the type header and the row layout, then derives the row count from the buffer length.
    /// Example: 100 bytes, head 10, tail 6 and stride 12 give (100 - 10 - 6) / 12 = 7 rows. Integer
    /// division drops a partial row, and a zero stride or no room past head and tail leaves the
    /// count at 0.
    /// </summary>
    internal BitRecord(MessageFactory factory, int typeId, byte[] data)
    {
        TableReader reader = factory.GetDriver();
        this.Context = factory;
        this.data = data;
        TableHeader typeHeader = null;
        int count = 0;
        if (typeId != 0)
        {
            typeHeader = reader.GetTypeEntry(typeId);
            ByteStreamReader definition = reader.ReadRecord(typeHeader.DefinitionRef);
            // The first int of the definition is consumed here, so RecordHeader reads from the
            // position after it.
            if (definition.ReadInt32() != 0)
            {
                this.layout = new RecordHeader(definition);
                if (this.layout.SecondIndex > 0)
                {
                    int remaining = data.Length - this.layout.FirstIndex - this.layout.ThirdIndex;
                    if (remaining > 0)
                    {
                        count = remaining / this.layout.SecondIndex;
                    }
                }
            }
        }
        this.typeId = typeId;
        this.header = typeHeader;
        this.recordCount = count;
    }

    internal int GetRecordCount()
    {
        return this.recordCount;
    }

    /// <summary>
    /// Rebuilds the buffer for the given row count. It keeps the head and as many existing rows as
    /// fit, moves the tail to the new end and zero-fills new rows. Example: head 10, tail 6, stride
    /// 12, 100 old bytes and count 5 give a new length of 76; the first 70 bytes are copied and the
    /// last 6 old bytes land at 70 to 75. Growing to 9 rows gives 124 bytes, with the first 94
    /// copied and the tail at 118.
    /// </summary>
    internal void Resize(int count)
    {
        // Only layouts with a non-zero FourthIndex and a positive stride can be resized; any other
        // layout gets an ArgumentException.
        if (this.layout.FourthIndex != 0 && this.layout.SecondIndex > 0)
        {
            TableReader reader = this.Context.GetDriver();
            byte[] oldData = this.data;
            int newLength = this.layout.FirstIndex + this.layout.ThirdIndex + this.layout.SecondIndex * count;
            // The new length may not exceed the value ReadRootCount returns; a larger request
            // throws ArgumentException formatted with the count.
            if (newLength <= reader.ReadRootCount())
            {
                byte[] newData = new byte[newLength];
                int remaining = oldData.Length;
                // Head and tail lengths are clipped to what the old buffer holds. The head copy is
                // then extended by the rows that survive, so head and rows are copied as one
                // contiguous block.
                int headLength = Math.Min(this.layout.FirstIndex, remaining);
                remaining -= headLength;
                int tailLength = Math.Min(this.layout.ThirdIndex, remaining);
                remaining -= tailLength;
                headLength += Math.Min(this.layout.SecondIndex * count, remaining);
                if (headLength > 0)
                {
                    Buffer.BlockCopy(oldData, 0, newData, 0, headLength);
                }
                if (tailLength > 0)
                {
                    Buffer.BlockCopy(oldData, oldData.Length - tailLength, newData, newLength - tailLength, tailLength);
                }
                // Count and buffer are swapped before the triggers run, so trigger expressions see
                // the new size and row count.
                this.recordCount = count;
                this.data = newData;
                if (this.header.TriggerRef != 0)
                {
                    this.ApplyTriggers(reader.ReadRecord(this.header.TriggerRef), 0);
                    return;
                }
            }
            else
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText23(), new object[]
                {
                    count
                }));
            }
        }
        else
        {
            throw new ArgumentException(ExceptionMessages.GetText24());
        }
    }

    /// <summary>
    /// A typeless record gets a default EmptyMessageInfo value; any other gets a MessageInfo built
    /// from the driver and the type id.
    /// </summary>
    internal IMessageInfo CreateMessageInfo()
    {
        if (this.typeId == 0)
        {
            return default(EmptyMessageInfo);
        }
        return new MessageInfo(this.Context.GetDriver(), this.typeId);
    }

    /// <summary>
    /// Returns false for a typeless record or when the header condition evaluates to zero.
    /// Otherwise it checks each property in the entry list and fails on the first Invalid status.
    /// </summary>
    internal bool Validate()
    {
        TableReader reader = this.Context.GetDriver();
        if (this.typeId == 0)
        {
            return false;
        }
        if (this.header.ConditionRef != 0 && !this.IsTrue(reader.ReadRecord(this.header.ConditionRef), 0))
        {
            return false;
        }
        if (this.header.EntryListRef != 0)
        {
            ByteStreamReader entries = reader.ReadRecord(this.header.EntryListRef);
            // The entry list is a count followed by pairs of ints; the first int of each pair is
            // skipped and the second selects the property header.
            int entryCount = entries.ReadInt32();
            while (entryCount-- > 0)
            {
                entries.ReadInt32();
                TableHeader2 property = reader.GetHeaderCached(entries.ReadInt32());
                int first = 0;
                int last = 0;
                PackedFieldMask mask = new PackedFieldMask(reader.ReadRecord(property.fieldRows).ReadInt32());
                // A row property (empty mask flag) is checked for every row from 1 to the row
                // count, and for none when the count is 0. A record-level property is checked once
                // at index 0, because first and last both stay 0.
                if (mask.IsEmpty())
                {
                    first = 1;
                    last = this.recordCount;
                }
                for (int index = first; index <= last; index++)
                {
                    switch (this.GetStatus(property, index))
                    {
                        // A Disabled property passes validation like an Ok one; any status other
                        // than the three listed is an internal error.
                        case PropertyStatus.Ok:
                            break;
                        case PropertyStatus.Disabled:
                            break;
                        case PropertyStatus.Invalid:
                            return false;
                        default:
                            throw new InternalErrorException(9570561);
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Runs a postfix program from the stream until Stop, on a 128-slot stack of longs. Offset
    /// reads from record at the given index, and TOff reads from root at index 0. Binary operators
    /// pop the right operand and replace the left one with the result. Example: Long 5, Long 3, GT,
    /// Stop returns 1.
    /// </summary>
    internal static long Evaluate(BitRecord record, BitRecord root, ByteStreamReader program, int index)
    {
        int top = -1;
        long[] stack = new long[128];
        while (true)
        {
            switch ((Opcode)program.ReadInt32())
            {
                case Opcode.Stop:
                    {
                        // Stop requires exactly one value left on the stack; an empty or deeper
                        // stack is an internal error.
                        if (top != 0)
                        {
                            throw new InternalErrorException(9570613);
                        }
                        return stack[0];
                    }
                case Opcode.Offset:
                    {
                        if (record == null)
                        {
                            throw new InternalErrorException(9701377);
                        }
                        // Pushes the bits that the embedded mask list selects, from the record's
                        // row at index, or from the whole buffer when index is 0.
                        stack[++top] = record.ReadBits(program.ReadOptionalReader(), index);
                        break;
                    }
                case Opcode.Long:
                    {
                        stack[++top] = program.ReadInt64();
                        break;
                    }
                case Opcode.Size:
                    {
                        if (record == null)
                        {
                            throw new InternalErrorException(9701378);
                        }
                        // Size carries one operand that must be zero, and it pushes the buffer
                        // length in bytes, not the row count.
                        if (program.ReadInt32() != 0)
                        {
                            throw new InternalErrorException(10951168);
                        }
                        stack[++top] = record.data.Length;
                        break;
                    }
                case Opcode.PropertyCount:
                    {
                        if (record == null)
                        {
                            throw new InternalErrorException(9701379);
                        }
                        stack[++top] = record.recordCount;
                        break;
                    }
                case Opcode.BNot:
                    {
                        // BNot pops nothing: it replaces the top with 1 if it was zero and with 0
                        // otherwise.
                        stack[top] = ((stack[top] != 0L) ? 0L : 1L);
                        break;
                    }
                case Opcode.LOr:
                    {
                        long right = stack[top--];
                        long left = stack[top];
                        stack[top] = ((left != 0L || right != 0L) ? 1L : 0L);
                        break;
                    }
                case Opcode.LAnd:
                    {
                        long right = stack[top--];
                        long left = stack[top];
                        stack[top] = ((left != 0L && right != 0L) ? 1L : 0L);
                        break;
                    }
                case Opcode.EQ:
                    {
                        long right = stack[top--];
                        long left = stack[top];
                        stack[top] = ((left == right) ? 1L : 0L);
                        break;
                    }
                case Opcode.NE:
                    {
                        long right = stack[top--];
                        long left = stack[top];
                        stack[top] = ((left != right) ? 1L : 0L);
                        break;
                    }
                case Opcode.LE:
                    {
                        long right = stack[top--];
                        long left = stack[top];
                        stack[top] = ((left <= right) ? 1L : 0L);
                        break;
                    }
                case Opcode.GE:
                    {
                        long right = stack[top--];
                        long left = stack[top];
                        stack[top] = ((left >= right) ? 1L : 0L);
                        break;
                    }
                case Opcode.LT:
                    {
                        long right = stack[top--];
                        long left = stack[top];
                        stack[top] = ((left < right) ? 1L : 0L);
                        break;
                    }
                case Opcode.GT:
                    {
                        long right = stack[top--];
                        long left = stack[top];
                        stack[top] = ((left > right) ? 1L : 0L);
                        break;
                    }
                case Opcode.Plus:
                    {
                        long right = stack[top--];
                        long left = stack[top];
                        stack[top] = right - left + 1L;
                        break;
                    }
                case Opcode.TOff:
                    {
                        if (root == null)
                        {
                            throw new InternalErrorException(9701120);
                        }
                        // When called through the instance Evaluate, root is the context's
                        // property buffer.
                        stack[++top] = root.ReadBits(program.ReadOptionalReader(), 0);
                        break;
                    }
                default:
                    {
                        throw new InternalErrorException(9570614);
                    }
            }
        }
    }

    /// <summary>
    /// Sums the set-bit counts of a zero-terminated mask list. When a record is given, each mask
    /// with the non-empty flag is checked against the buffer, with negative offsets counted back
    /// from the end (offset -2 on 10 bytes is 8). An offset outside the buffer makes the method
    /// return -1. A list that adds up to zero bits is an internal error.
    /// </summary>
    internal static int CountBits(ByteStreamReader masks, BitRecord record)
    {
        int total = 0;
        while (true)
        {
            int value = masks.ReadInt32();
            if (value == 0)
            {
                break;
            }
            PackedFieldMask mask = new PackedFieldMask(value);
            // Without a record, or for a mask without the non-empty flag, the mask is counted with
            // no bounds or kind check.
            if (record != null && mask.IsNotEmpty())
            {
                if (mask.GetKind() >= 1)
                {
                    throw new InternalErrorException(9570563);
                }
                byte[] bytes = record.data;
                int offset = mask.GetSignedField();
                if (offset < 0)
                {
                    offset += bytes.Length;
                }
                if (offset < 0 || offset >= bytes.Length)
                {
                    return -1;
                }
            }
            total += BitOperations.CountSetBits(mask.GetValidIndex());
        }
        if (total == 0)
        {
            throw new InternalErrorException(9570562);
        }
        return total;
    }

    /// <summary>
    /// Walks the list the same way as CountBits but sums each mask's byte length, which must be
    /// positive. The bounds check requires the whole span to fit: offset 8 with length 3 on a
    /// 10-byte buffer returns -1, because its last byte would be at 10.
    /// </summary>
    internal static int CountBytes(ByteStreamReader masks, BitRecord record)
    {
        int total = 0;
        while (true)
        {
            int value = masks.ReadInt32();
            if (value == 0)
            {
                break;
            }
            PackedFieldMask mask = new PackedFieldMask(value);
            int length = mask.GetIndex();
            if (length <= 0)
            {
                throw new InternalErrorException(9570565);
            }
            if (record != null && mask.IsNotEmpty())
            {
                if (mask.GetKind() >= 1)
                {
                    throw new InternalErrorException(9570566);
                }
                byte[] bytes = record.data;
                int offset = mask.GetSignedField();
                if (offset < 0)
                {
                    offset += bytes.Length;
                }
                if (offset < 0 || offset + length - 1 >= bytes.Length)
                {
                    return -1;
                }
            }
            total += length;
        }
        if (total == 0)
        {
            throw new InternalErrorException(9570564);
        }
        return total;
    }

    /// <summary>
    /// Returns the length of the contiguous extent. With a record, it returns -1 when the buffer
    /// ends before the extent starts; a buffer reaching past the extent's end is an internal error,
    /// and a buffer ending exactly at Offset is allowed.
    /// </summary>
    internal static int ComputeExtent(ByteStreamReader masks, BitRecord record)
    {
        RecordExtent extent = new RecordExtent(masks);
        if (record != null)
        {
            int tail = record.data.Length - extent.Offset;
            if (tail < 0)
            {
                return -1;
            }
            if (tail > extent.Length)
            {
                throw new InternalErrorException(9570573);
            }
        }
        return extent.Length;
    }

    /// <summary>
    /// Looks up the property and checks its index. A false methodRows expression is an internal
    /// error, a true parameterRows expression returns null, and otherwise the value is read through
    /// the accessor for typeRows with the fieldRows mask record.
    /// </summary>
    internal object GetValue(string name, int index, object argument)
    {
        TableReader reader = this.Context.GetDriver();
        TableHeader2 property = this.FindProperty(name, index);
        if (property.methodRows != 0 && !this.IsTrue(reader.ReadRecord(property.methodRows), index))
        {
            throw new InternalErrorException(13042256);
        }
        if (property.parameterRows != 0 && this.IsTrue(reader.ReadRecord(property.parameterRows), index))
        {
            return null;
        }
        return reader.CreateAccessor(property.typeRows, this).GetValue(reader.ReadRecord(property.fieldRows), index, argument);
    }

    /// <summary>
    /// Writes through the property's accessor after the same methodRows gate as GetValue, then runs
    /// the property's eventRows triggers at the same index.
    /// </summary>
    internal void SetValue(string name, int index, object value)
    {
        TableReader reader = this.Context.GetDriver();
        TableHeader2 property = this.FindProperty(name, index);
        // A property for which HasWideIndexes is true cannot be set on the context's own property
        // buffer; this check comes before the methodRows gate.
        if (this.Context.GetPropertyBuffer() == this && property.HasWideIndexes())
        {
            throw new InvalidOperationException(ExceptionMessages.GetText20());
        }
        if (property.methodRows != 0 && !this.IsTrue(reader.ReadRecord(property.methodRows), index))
        {
            throw new InternalErrorException(13042257);
        }
        reader.CreateAccessor(property.typeRows, this).SetValue(reader.ReadRecord(property.fieldRows), index, value);
        if (property.eventRows != 0)
        {
            this.ApplyTriggers(reader.ReadRecord(property.eventRows), index);
        }
    }

    /// <summary>
    /// FindProperty checks the name and index first, so a bad name or index throws before any
    /// status is computed.
    /// </summary>
    internal PropertyStatus GetStatus(string name, int index)
    {
        TableHeader2 property = this.FindProperty(name, index);
        return this.GetStatus(property, index);
    }

    /// <summary>
    /// Returns a separate copy of the buffer, so changes to the result do not reach this record.
    /// </summary>
    internal byte[] CloneData()
    {
        return this.data.Clone() as byte[];
    }

    /// <summary>
    /// Scatters the low bits of value over the masks in list order; each mask takes as many bits as
    /// it has set, starting where the previous mask stopped. Example: masks with 4 and 3 set bits
    /// receive bits 0-3 and 4-6 of value.
    /// </summary>
    internal void WriteBits(ByteStreamReader masks, int index, long value)
    {
        int shift = 0;
        while (true)
        {
            int packed = masks.ReadInt32();
            if (packed == 0)
            {
                break;
            }
            PackedFieldMask mask = new PackedFieldMask(packed);
            int offset;
            byte[] bytes;
            // At index 0 the mask must carry the non-empty flag and a kind of 0, and its offset
            // must land inside the buffer; otherwise the write throws.
            if (index == 0)
            {
                if (mask.IsEmpty())
                {
                    throw new InternalErrorException(9570594);
                }
                if (mask.GetKind() >= 1)
                {
                    throw new InternalErrorException(9570595);
                }
                bytes = this.data;
                offset = mask.GetSignedField();
                if (offset < 0)
                {
                    offset += bytes.Length;
                }
                if (offset < 0 || offset >= bytes.Length)
                {
                    throw new InternalErrorException(9570596);
                }
            }
            else
            {
                // A row mask must not carry the non-empty flag, and its offset must fall inside
                // one row. Example: stride 12, head 10, offset -1 and row 3 give 11, then 11 + 24
                // + 10 = 45.
                if (mask.IsNotEmpty())
                {
                    throw new InternalErrorException(9570597);
                }
                offset = mask.GetSignedField();
                if (offset < 0)
                {
                    offset += this.layout.SecondIndex;
                }
                if (offset < 0 || offset >= this.layout.SecondIndex)
                {
                    throw new InternalErrorException(9570598);
                }
                offset += this.layout.SecondIndex * (index - 1) + this.layout.FirstIndex;
                bytes = this.data;
            }
            int bits = mask.GetValidIndex();
            // Shifts value down past the bits already written, then up by what CountLeadingZeros
            // gives for the mask, and cuts the result to the mask.
            int part = (int)(value >> shift << BitOperations.CountLeadingZeros(bits)) & bits;
            // Only bits inside the mask change in the target byte; all other bits of that byte are
            // kept.
            bytes[offset] = (byte)(bytes[offset] & ~bits | part);
            shift += BitOperations.CountSetBits(bits);
        }
    }

    /// <summary>
    /// Gathers mask bits into a long, low bits first, in the same order and with the same shifts as
    /// WriteBits. Unlike WriteBits, a whole-buffer offset outside the buffer reads as 0 instead of
    /// throwing.
    /// </summary>
    internal long ReadBits(ByteStreamReader masks, int index)
    {
        long result = 0L;
        int shift = 0;
        while (true)
        {
            int packed = masks.ReadInt32();
            if (packed == 0)
            {
                break;
            }
            PackedFieldMask mask = new PackedFieldMask(packed);
            int current;
            if (index == 0)
            {
                if (mask.IsEmpty())
                {
                    throw new InternalErrorException(9570589);
                }
                if (mask.GetKind() >= 1)
                {
                    throw new InternalErrorException(9570590);
                }
                byte[] bytes = this.data;
                int offset = mask.GetSignedField();
                if (offset < 0)
                {
                    offset += bytes.Length;
                }
                current = (offset < 0 || offset >= bytes.Length) ? 0 : bytes[offset];
            }
            else
            {
                if (mask.IsNotEmpty())
                {
                    throw new InternalErrorException(9570592);
                }
                int offset = mask.GetSignedField();
                if (offset < 0)
                {
                    offset += this.layout.SecondIndex;
                }
                if (offset < 0 || offset >= this.layout.SecondIndex)
                {
                    throw new InternalErrorException(9570593);
                }
                // The row address is the same as in WriteBits: head + stride * (index - 1) +
                // offset within the row.
                current = this.data[offset + this.layout.SecondIndex * (index - 1) + this.layout.FirstIndex];
            }
            int bits = mask.GetValidIndex();
            result |= (long)((current & bits) >> BitOperations.CountLeadingZeros(bits)) << shift;
            shift += BitOperations.CountSetBits(bits);
        }
        return result;
    }

    /// <summary>
    /// Copies consecutive slices of value into each mask's byte span in list order, with position
    /// counting the bytes earlier masks took. Value must therefore hold at least the sum of all
    /// span lengths. A whole-buffer span must fit entirely within the buffer, and a row span within
    /// one row.
    /// </summary>
    internal void WriteBytes(ByteStreamReader masks, int index, byte[] value)
    {
        int position = 0;
        while (true)
        {
            int packed = masks.ReadInt32();
            if (packed == 0)
            {
                break;
            }
            PackedFieldMask mask = new PackedFieldMask(packed);
            // The flag rule is the same as for bit access: the non-empty flag at index 0 and none
            // for rows. The span length comes from the mask's index and must be positive.
            if (index == 0)
            {
                if (!mask.IsNotEmpty())
                {
                    throw new InternalErrorException(9570606);
                }
            }
            else
            {
                if (!mask.IsEmpty())
                {
                    throw new InternalErrorException(9570610);
                }
            }
            int length = mask.GetIndex();
            if (length <= 0)
            {
                throw new InternalErrorException((index == 0) ? 9570607 : 9570611);
            }
            int offset;
            byte[] bytes;
            if (index == 0)
            {
                if (mask.GetKind() >= 1)
                {
                    throw new InternalErrorException(9570608);
                }
                bytes = this.data;
                offset = mask.GetSignedField();
                if (offset < 0)
                {
                    offset += bytes.Length;
                }
                if (offset < 0 || offset + length > bytes.Length)
                {
                    throw new InternalErrorException(9570609);
                }
            }
            else
            {
                offset = mask.GetSignedField();
                if (offset < 0)
                {
                    offset += this.layout.SecondIndex;
                }
                if (offset < 0 || offset + length > this.layout.SecondIndex)
                {
                    throw new InternalErrorException(9570612);
                }
                offset += this.layout.SecondIndex * (index - 1) + this.layout.FirstIndex;
                bytes = this.data;
            }
            for (int i = 0; i < length; i++)
            {
                bytes[offset + i] = value[position + i];
            }
            position += length;
        }
    }

    /// <summary>
    /// Works like WriteBytes in reverse: it joins the spans in list order into a new array, with
    /// the same flag, length, kind and range checks. Any failed check throws, so partial data is
    /// never returned.
    /// </summary>
    internal byte[] ReadBytes(ByteStreamReader masks, int index)
    {
        byte[] result;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            while (true)
            {
                int packed = masks.ReadInt32();
                if (packed == 0)
                {
                    break;
                }
                PackedFieldMask mask = new PackedFieldMask(packed);
                if (index == 0)
                {
                    if (!mask.IsNotEmpty())
                    {
                        throw new InternalErrorException(9570599);
                    }
                }
                else
                {
                    if (!mask.IsEmpty())
                    {
                        throw new InternalErrorException(9570603);
                    }
                }
                int length = mask.GetIndex();
                if (length <= 0)
                {
                    throw new InternalErrorException((index == 0) ? 9570600 : 9570604);
                }
                int offset;
                byte[] bytes;
                if (index == 0)
                {
                    if (mask.GetKind() >= 1)
                    {
                        throw new InternalErrorException(9570601);
                    }
                    bytes = this.data;
                    offset = mask.GetSignedField();
                    if (offset < 0)
                    {
                        offset += bytes.Length;
                    }
                    if (offset < 0 || offset + length > bytes.Length)
                    {
                        throw new InternalErrorException(9570602);
                    }
                }
                else
                {
                    offset = mask.GetSignedField();
                    if (offset < 0)
                    {
                        offset += this.layout.SecondIndex;
                    }
                    if (offset < 0 || offset + length > this.layout.SecondIndex)
                    {
                        throw new InternalErrorException(9570605);
                    }
                    offset += this.layout.SecondIndex * (index - 1) + this.layout.FirstIndex;
                    bytes = this.data;
                }
                for (int j = 0; j < length; j++)
                {
                    memoryStream.WriteByte(bytes[offset + j]);
                }
            }
            result = memoryStream.ToArray();
        }
        return result;
    }

    /// <summary>
    /// Replaces everything from the extent's Offset to the end of the buffer with value, and the
    /// current tail must be between 0 and the extent length. When value's length differs from the
    /// tail, a new buffer of Offset + value.Length bytes keeps the prefix. Example: Offset 20, a
    /// 30-byte buffer and a 4-byte value give a 24-byte buffer.
    /// </summary>
    internal void ReplaceData(ByteStreamReader masks, byte[] value)
    {
        RecordExtent extent = new RecordExtent(masks);
        byte[] bytes = this.data;
        int tail = bytes.Length - extent.Offset;
        if (tail < 0)
        {
            throw new InternalErrorException(9570581);
        }
        if (tail > extent.Length)
        {
            throw new InternalErrorException(9570580);
        }
        // When the lengths are equal, value overwrites the tail in place and no triggers run.
        bool resized = tail != value.Length;
        if (resized)
        {
            this.data = new byte[extent.Offset + value.Length];
            Buffer.BlockCopy(bytes, 0, this.data, 0, extent.Offset);
            bytes = this.data;
        }
        if (value.Length != 0)
        {
            Buffer.BlockCopy(value, 0, bytes, extent.Offset, value.Length);
        }
        if (resized && this.header.TriggerRef != 0)
        {
            this.ApplyTriggers(this.Context.GetDriver().ReadRecord(this.header.TriggerRef), 0);
        }
    }

    /// <summary>
    /// Copies the bytes from the extent's Offset to the end of the buffer. A buffer that ends at or
    /// before Offset gives an empty array, while ComputeExtent returns -1 and ReplaceData throws
    /// for a negative tail.
    /// </summary>
    internal byte[] ReadTail(ByteStreamReader masks)
    {
        RecordExtent extent = new RecordExtent(masks);
        byte[] bytes = this.data;
        int tail = bytes.Length - extent.Offset;
        if (tail <= 0)
        {
            return new byte[0];
        }
        if (tail > extent.Length)
        {
            throw new InternalErrorException(9570588);
        }
        byte[] result = new byte[tail];
        Buffer.BlockCopy(bytes, extent.Offset, result, 0, tail);
        return result;
    }

    /// <summary>
    /// Resolves a name through the string table and this type's entry list. A null name throws
    /// ArgumentNullException. A typeless record, a name missing from the string table, a type with
    /// no entry list or a failed lookup throws ArgumentException. The index rule is enforced next.
    /// </summary>
    private TableHeader2 FindProperty(string name, int index)
    {
        TableReader reader = this.Context.GetDriver();
        if (name == null)
        {
            throw new ArgumentNullException(StringTable.Get(868783011), ExceptionMessages.GetText09());
        }
        if (this.header == null)
        {
            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), new object[]
            {
                name
            }), StringTable.Get(868783064));
        }
        int nameIndex = reader.FindStringIndex(name);
        if (nameIndex == 0)
        {
            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), new object[]
            {
                name
            }), StringTable.Get(868783053));
        }
        int entryList = this.header.EntryListRef;
        if (entryList == 0)
        {
            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), new object[]
            {
                name
            }));
        }
        int entryIndex = reader.LookupByKey(entryList, nameIndex);
        if (entryIndex == 0)
        {
            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), new object[]
            {
                name
            }), StringTable.Get(868783042));
        }
        TableHeader2 result = new TableHeader2(reader.ReadRecord(entryIndex));
        PackedFieldMask mask = new PackedFieldMask(reader.ReadRecord(result.fieldRows).ReadInt32());
        // An empty flag on the first field mask marks a row property, which needs an index from 1
        // to the row count; with zero rows every index fails. Record-level properties need index
        // 0.
        if (mask.IsEmpty())
        {
            if (index < 1 || index > this.recordCount)
            {
                throw new ArgumentOutOfRangeException(StringTable.Get(868783095), index, string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText19(), new object[]
                {
                    name,
                    index
                }));
            }
        }
        else
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException(StringTable.Get(868783084), index, string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText19(), new object[]
                {
                    name,
                    index
                }));
            }
        }
        return result;
    }

    /// <summary>
    /// Any non-zero result counts as true.
    /// </summary>
    private bool IsTrue(ByteStreamReader expression, int index)
    {
        return this.Evaluate(expression, index) != 0L;
    }

    /// <summary>
    /// The order of checks matters. A false methodRows gate gives Disabled before the accessor is
    /// asked, and any non-Ok accessor status is returned unchanged. Only after that can a false
    /// propertyRows check turn Ok into Invalid.
    /// </summary>
    private PropertyStatus GetStatus(TableHeader2 property, int index)
    {
        TableReader reader = this.Context.GetDriver();
        if (property.methodRows != 0 && !this.IsTrue(reader.ReadRecord(property.methodRows), index))
        {
            return PropertyStatus.Disabled;
        }
        PropertyStatus result = reader.CreateAccessor(property.typeRows, this).GetStatus(reader.ReadRecord(property.fieldRows), index);
        if (result != PropertyStatus.Ok)
        {
            return result;
        }
        if (property.propertyRows != 0 && !this.IsTrue(reader.ReadRecord(property.propertyRows), index))
        {
            return PropertyStatus.Invalid;
        }
        return PropertyStatus.Ok;
    }

    /// <summary>
    /// Reads pairs of condition and action list until a zero condition reference. For each
    /// condition that is true at index, every action in its zero-terminated list evaluates its
    /// expression and writes the result to its target masks at that index. Actions run in order, so
    /// later conditions and expressions see values written by earlier ones.
    /// </summary>
    private void ApplyTriggers(ByteStreamReader triggers, int index)
    {
        TableReader reader = this.Context.GetDriver();
        int conditionRef;
        while ((conditionRef = triggers.ReadInt32()) != 0)
        {
            int actionListRef;
            // The action list reference is read even when the condition is false, so the stream
            // stays aligned on the next pair.
            actionListRef = triggers.ReadInt32();
            if (this.IsTrue(reader.ReadRecord(conditionRef), index))
            {
                ByteStreamReader actions = reader.ReadRecord(actionListRef);
                int actionRef;
                while ((actionRef = actions.ReadInt32()) != 0)
                {
                    ByteStreamReader action = reader.ReadRecord(actionRef);
                    ByteStreamReader expression = action.ReadOptionalReader();
                    ByteStreamReader target = action.ReadOptionalReader();
                    this.WriteBits(target, index, this.Evaluate(expression, index));
                }
            }
        }
    }

    /// <summary>
    /// Binds this record as the row source and the context's property buffer as root; root may be
    /// this same record.
    /// </summary>
    private long Evaluate(ByteStreamReader expression, int index)
    {
        return BitRecord.Evaluate(this, this.Context.GetPropertyBuffer(), expression, index);
    }

    /// <summary>
    /// Merges a zero-terminated mask list into one contiguous byte range. Each mask needs the
    /// non-empty flag, a kind of 0, a non-negative offset and a positive length, and must start
    /// where the previous mask ended. Example: start 8 length 4, then start 12 length 6, give
    /// Offset 8 and Length 10; a second start of 13 is an internal error.
    /// </summary>
    private struct RecordExtent
    {
        internal readonly int Offset;

        internal readonly int Length;

        internal RecordExtent(ByteStreamReader masks)
        {
            int packed = masks.ReadInt32();
            if (packed == 0)
            {
                throw new InternalErrorException(9570582);
            }
            int offset = 0;
            int length = -1;
            do
            {
                PackedFieldMask mask = new PackedFieldMask(packed);
                if (mask.IsEmpty())
                {
                    throw new InternalErrorException(9570584);
                }
                if (mask.GetKind() != 0)
                {
                    throw new InternalErrorException(9570585);
                }
                int start = mask.GetSignedField();
                if (start < 0)
                {
                    throw new InternalErrorException(9570586);
                }
                int size = mask.GetIndex();
                if (size <= 0)
                {
                    throw new InternalErrorException(9570587);
                }
                if (length == -1)
                {
                    length = size;
                    offset = start;
                }
                else
                {
                    if (start != offset + length)
                    {
                        throw new InternalErrorException(12789504);
                    }
                    length += size;
                }
                packed = masks.ReadInt32();
            }
            while (packed != 0);
            if (length == -1)
            {
                throw new InternalErrorException(9570582);
            }
            this.Offset = offset;
            this.Length = length;
        }
    }
}
