/*
 * Builds a table-driver binary in memory, loads it through MessageDriverLoader and checks message
 * layout through the resulting factory. BuildDriver lays out nested object arrays as records,
 * collects them depth-first and writes them in two passes: the first pass sizes them and the
 * second writes them with resolved offsets. The tests read back what the factory produces in two
 * ways. Payload stores a message and drops the 8-byte header, and Load wraps raw bytes in that
 * header so LoadMessage can parse them. xUnit builds a new instance for each test, so every test
 * gets its own factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ace;
using Xunit;

namespace MasterPanel.Tests.Ace.Messages
{
    /// <summary>
    /// The rules of the table driver's messages through MessageDriverLoader, on a driver built here:
    /// message "m" has 3 head bytes, rows of 2 bytes and 1 tail byte; its trigger writes 0x5A to
    /// byte 0; header field "w" is 16 bits, low byte at offset 2, high byte at offset -1 (the tail);
    /// row field "r" is the second byte of a row. "f" has 2 head bytes and no resizable rows.
    /// </summary>
    public sealed class TableMessageTests
    {
        /// <summary>
        /// BuildDriver writes this value into the driver header. The Count test derives its first
        /// refused row count from it: 3 head bytes, 4 rows of 2 bytes and 1 tail byte make exactly
        /// 12, while 5 rows would need 14.
        /// </summary>
        const int MaxSize = 12;
        readonly IMessageFactory factory = global::Ace.Messages.MessageDriverLoader.LoadDriver(new MemoryStream(BuildDriver())).CreateFactory();

        [Fact]
        public void VarintsCarrySignAndBigEndianExtraBytes()
        {
            // Starting at offset 1 skips the leading 0. Each first byte holds a sign bit 0x80, the
            // count of extra bytes in bits 4 to 6 and the top bits of the magnitude. 05 decodes to
            // 5. 11 23 has one extra byte, giving 0x123. A2 01 00 is negative with two extra
            // bytes, giving magnitude 0x20100. 30 01 02 03 has three extra bytes, giving 0x010203.
            var reader = new ByteStreamReader(new byte[] { 0, 0x05, 0x11, 0x23, 0xA2, 0x01, 0x00, 0x30, 1, 2, 3 }, 1);

            Assert.Equal(5, reader.ReadInt32());
            Assert.Equal(0x123, reader.ReadInt32());
            Assert.Equal(-0x20100, reader.ReadInt32());
            Assert.Equal(0x010203L, reader.ReadInt64());
        }

        [Fact]
        public void NewMessageHoldsHeadAndTailWithTriggerValues()
        {
            IMessage message = factory.CreateMessage("m");

            Assert.Equal(0, message.Count);
            // With zero rows the payload is only the 3 head bytes plus the 1 tail byte. The
            // trigger has already set byte 0.
            Assert.Equal(new byte[] { 0x5A, 0, 0, 0 }, Payload(message));
        }

        [Fact]
        public void HeaderFieldMasksPlaceLowBitsFirstAndNegativeOffsetsFromTheEnd()
        {
            IMessage message = factory.CreateMessage("m");
            message.Count = 1;
            message.SetProperty("w", 0, 0x1234);

            // With Count 1 the payload is 3 + 2 + 1 = 6 bytes. The low byte 0x34 goes to offset 2,
            // and offset -1 names index 5, the last byte, which gets 0x12.
            Assert.Equal(new byte[] { 0x5A, 0, 0x34, 0, 0, 0x12 }, Payload(message));
            Assert.Equal(0x1234, message.GetProperty("w", 0, typeof(int)));
        }

        [Fact]
        public void RowFieldIsPlacedAfterTheHeadByRowAndTakesIndexesOneToCount()
        {
            IMessage message = factory.CreateMessage("m");
            message.Count = 2;
            message.SetProperty("r", 2, 7);

            // With Count 2 the payload is 8 bytes. Row 2 starts at 3 + 2 = 5, so its second byte
            // is index 6.
            Assert.Equal(new byte[] { 0x5A, 0, 0, 0, 0, 0, 7, 0 }, Payload(message));
            // Row fields accept only indexes 1 to Count (here 1 and 2), and the header field "w"
            // accepts only index 0.
            Refused(() => message.GetProperty("r", 0, null));
            Refused(() => message.GetProperty("r", 3, null));
            Refused(() => message.GetProperty("w", 1, null));
        }

        [Fact]
        public void CountResizesKeepingTheFirstRowsAndTheTail()
        {
            IMessage message = factory.CreateMessage("m");
            message.Count = 2;
            message.SetProperty("r", 1, 1);
            message.SetProperty("r", 2, 2);
            message.SetProperty("w", 0, 0x0900);

            message.Count = 1;

            Assert.Equal(1, message.Count);
            // Shrinking to one row keeps row 1 (value 1 at index 4). The tail byte 0x09, the high
            // byte of "w", moves to the new end at index 5.
            Assert.Equal(new byte[] { 0x5A, 0, 0, 0, 1, 9 }, Payload(message));
            // (12 - 4) / 2 + 1 = 5 rows would need 3 + 10 + 1 = 14 bytes, which is over MaxSize.
            // The count then stays at 1.
            Refused(() => message.Count = (MaxSize - 4) / 2 + 1);
            Assert.Equal(1, message.Count);
            // "f" is built with zero row and tail sizes, so it refuses any Count.
            Refused(() => factory.CreateMessage("f").Count = 1);
        }

        [Fact]
        public void FieldPastTheEndOfALoadedMessageIsDisabled()
        {
            // The driver's length tree maps both 2-byte and 4-byte payloads to "m", so both loads
            // resolve to that message.
            IMessage shortMessage = Load(0x5A, 0);
            IMessage fullMessage = Load(0x5A, 0, 0x34, 0x12);

            Assert.Equal("m", shortMessage.Info.Id);
            // Offset 2 lies past the end of a 2-byte payload, so the field reads as disabled
            // rather than failing.
            Assert.Equal(PropertyStatus.Disabled, shortMessage.GetPropertyStatus("w", 0));
            Assert.Equal(PropertyStatus.Ok, fullMessage.GetPropertyStatus("w", 0));
            // Offset 2 holds 0x34, and offset -1 is index 3, which holds 0x12.
            Assert.Equal(0x1234, fullMessage.GetProperty("w", 0, typeof(int)));
        }

        [Fact]
        public void SixtyFourBitRangeFieldDescribesItsFullRange()
        {
            IAttributeCollection attributes = factory.CreateMessage("f").Info.Properties["q"].Attributes;

            // The eight masks of "q" cover whole bytes at offsets 0 to 7, which is 64 bits.
            // Enumerating the collection yields keys, so each value is read through the indexer.
            Assert.Contains("0:" + long.MaxValue, attributes.Select(key => attributes[key]));
        }

        // The message texts are hidden resources that read as null, so a formatted refusal surfaces as
        // the ArgumentNullException of its format: only the kind (a bad argument) is checked.
        static void Refused(Action action)
        {
            Assert.ThrowsAny<ArgumentException>(action);
        }

        byte[] Payload(IMessage message)
        {
            using (var stream = new MemoryStream())
            {
                factory.StoreMessage(stream, message);
                // The stored form begins with the same 8-byte header that Load builds.
                return stream.ToArray().Skip(8).ToArray();
            }
        }

        IMessage Load(params byte[] payload)
        {
            int protocol = factory.Driver.ProtocolType;
            // The header is AC E2, then the 4-byte protocol type high byte first, then a zero byte
            // and the length byte. This helper therefore only frames payloads shorter than 256
            // bytes.
            var frame = new byte[] { 0xAC, 0xE2, (byte)(protocol >> 24), (byte)(protocol >> 16), (byte)(protocol >> 8), (byte)protocol, 0, (byte)payload.Length };
            return factory.LoadMessage(new MemoryStream(frame.Concat(payload).ToArray()));
        }

        // The driver: records of varints (int), references to records (object[], written in the
        // 3-byte form so slots can be searched) and raw bytes, laid out from byte 32.
        static byte[] BuildDriver()
        {
            // A mask keeps its byte mask in the low byte and its offset in the bits above it
            // (0x0200 is offset 2, 0x0100 is offset 1). This Row value in the top byte marks an
            // offset as relative to the row.
            const int Row = 0x7F << 24;
            object[] range = { 0, 0, 10, 0, 0 };                      // FieldKind2.Range, no default, radix 10
            object[][] names = { new object[] { Bytes("f") }, new object[] { Bytes("m") }, new object[] { Bytes("q") }, new object[] { Bytes("r") }, new object[] { Bytes("w") } };
            // The mask list ends with a 0. The second mask is included only when it is nonzero, so
            // "r" gets one mask and "w" gets two.
            object[] Field(int masks0, int masks1) => new object[] { 0, range, masks1 == 0 ? new object[] { masks0, 0 } : new object[] { masks0, masks1, 0 }, 0, 0, 0, 0 };
            object[] w = Field(0x0200 | 0xFF, 0xFFFF00 | 0xFF);       // offset 2, then offset -1
            object[] r = Field(Row | 0x0100 | 0xFF, 0);               // row offset 1
            object[] write5A = { new object[] { 2, 0x5A, 0 }, new object[] { 0x00FF, 0 } };
            object[] triggers = { new object[] { 2, 1, 0 }, new object[] { write5A, 0 }, 0 };
            // The sizes record carries the 3 head, 2 row and 1 tail bytes from the summary. The
            // property list starts with its count, 2, followed by name/field pairs in name order.
            object[] m = { names[1], 0, 0, new object[] { 1, 3, 2, 1, 1 }, new object[] { 2, names[3], r, names[4], w }, 0, triggers };
            object[] q = { 0, range, Enumerable.Range(0, 8).Select(i => (object)(i << 8 | 0xFF)).Concat(new object[] { 0 }).ToArray(), 0, 0, 0, 0 };
            object[] f = { names[0], 0, 0, new object[] { 1, 2, 0, 0, 0 }, new object[] { 1, names[2], q }, 0, 0 };
            // Encode passes every number through Convert.ToInt64, so these long keys encode
            // exactly like ints.
            object[] tree = { 0, 0, 2, 2L, m, 0, 4L, m, 0 };          // keyed by length: 2 and 4 bytes are "m"
            object[] revision = { 1, 0, 20261218 };
            // The string and message lists begin with their counts, and the names stay in ordinal
            // order, f, m, q, r, w.
            object[] strings = { 5, names[0], names[1], names[2], names[3], names[4] };
            object[] messages = { 2, f, m };

            var offsets = new Dictionary<object[], int>();
            var order = new List<object[]>();
            // The four header roots are walked depth-first, so shared records such as the name
            // strings, range and "m" appear only once in order.
            Collect(new[] { revision, strings, messages, tree }, offsets, order);
            // Records start after a 32-byte header: 4 magic bytes, 12 fixed bytes, four 3-byte
            // root offsets (12 bytes) and 4 more bytes.
            int position = 32;
            foreach (object[] record in order)
            {
                offsets[record] = position;
                // Sizing with a null map works because a reference always encodes in 3 bytes
                // whatever its target, so every position is known before any offset is written.
                position += record.Sum(item => Encode(item, null).Length);
            }
            // Bytes appends a zero terminator, and Take(4) drops it so the magic is exactly 4
            // bytes.
            var driver = new List<byte>(Bytes("ACTB").Take(4));
            driver.AddRange(new byte[] { 0, 0, 0, 7, 0, 0, 0, 1, 0, 0, 0, 0 });
            foreach (object[] record in new[] { revision, strings, messages, tree })
                driver.AddRange(BitConverter.GetBytes(offsets[record]).Take(3).Reverse());
            driver.AddRange(new byte[] { 0, 0, MaxSize, 0 });
            foreach (object[] record in order)
                foreach (object item in record)
                    driver.AddRange(Encode(item, offsets));
            return driver.ToArray();
        }

        static void Collect(IEnumerable<object> items, Dictionary<object[], int> seen, List<object[]> order)
        {
            foreach (object[] record in items.OfType<object[]>())
            {
                // Skipping known records keeps shared records from being written twice and stops
                // recursion on a record that contains itself.
                if (seen.ContainsKey(record))
                    continue;
                // The 0 only marks the record as seen, and BuildDriver later replaces it with the
                // record's position.
                seen[record] = 0;
                order.Add(record);
                Collect(record, seen, order);
            }
        }

        static byte[] Encode(object item, Dictionary<object[], int> offsets)
        {
            if (item is byte[] raw)
                return raw;
            if (item is object[] record)
                return Varint(offsets == null ? 0 : offsets[record], 3);
            return Varint(Convert.ToInt64(item), 0);
        }

        static byte[] Varint(long value, int width)
        {
            long magnitude = Math.Abs(value);
            int extra = width > 0 ? width - 1 : 0;
            // With width 0, extra grows until the magnitude fits in 4 + 8 × extra bits. For 0x123,
            // 0x123 >> 4 is nonzero, then 0x123 >> 12 is zero, giving extra = 1 and the bytes 11
            // 23.
            while (width == 0 && magnitude >> (4 + 8 * extra) != 0)
                extra++;
            var bytes = new byte[extra + 1];
            bytes[0] = (byte)((value < 0 ? 0x80 : 0) | extra << 4 | (int)(magnitude >> (8 * extra)));
            for (int i = 1; i <= extra; i++)
                bytes[i] = (byte)(magnitude >> (8 * (extra - i)));
            return bytes;
        }

        static byte[] Bytes(string text)
        {
            // Each char is cast to a byte, so only its low 8 bits are kept, and a 0 terminator is
            // appended.
            return text.Select(c => (byte)c).Concat(new byte[] { 0 }).ToArray();
        }
    }
}
