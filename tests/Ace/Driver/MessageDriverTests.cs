/*
 * Tests the classic driver file by loading it once per test class instance into a message factory,
 * then building messages by id, storing them to byte frames and loading frames back. The two
 * private helpers produce the frame layout from the class summary: Store captures what the factory
 * writes, and Load wraps a hand-written payload in the same eight-byte header. The tests cover
 * rows, header fields, bit fields and unknown ids.
 */
using System;
using System.IO;
using System.Linq;
using Ace;
using Xunit;

namespace MasterPanel.Tests.Ace.Driver
{
    /// <summary>
    /// The shipped classic driver through MessageDriverLoader and its factory. Stored messages are
    /// frames AC E2 | ProtocolType | length | payload, the payload being [code][length of the rest][fields].
    /// </summary>
    public sealed class MessageDriverTests
    {
        readonly IMessageFactory factory;

        /// <summary>
        /// xUnit builds a new instance for every test, so the driver file is read again each time.
        /// </summary>
        public MessageDriverTests()
        {
            // Climbs from the test output folder to the first ancestor that holds the solution
            // file. If none does, GetDirectoryName eventually returns null and Path.Combine
            // throws.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "MasterPanel.sln")))
                dir = Path.GetDirectoryName(dir);
            using (var file = File.OpenRead(Path.Combine(dir, "DalvaVan.MasterPanel.Integration", "drivers", "ats.classic.drv")))
                factory = global::Ace.Messages.MessageDriverLoader.LoadDriver(file).CreateFactory();
        }

        [Fact]
        public void CommandWithRowsIsStoredAsAClassicPayloadAndLoadsBackWithItsValues()
        {
            IMessage command = factory.CreateMessage("alarm-action:arm-areas");
            command.Count = 3;
            for (int i = 1; i <= 3; i++)
                command.SetProperty("area", i, i);

            byte[] stored = Store(command);
            int protocol = factory.Driver.ProtocolType;
            // Header: AC E2, the protocol type as four big-endian bytes, then a two-byte
            // big-endian length. Here 5 = code byte + length byte + three area bytes.
            Assert.Equal(new byte[] { 0xAC, 0xE2, (byte)(protocol >> 24), (byte)(protocol >> 16), (byte)(protocol >> 8), (byte)protocol, 0, 5 },
                stored.Take(8).ToArray());
            // Skip(9) passes the header and the code byte, leaving the length of the rest (3)
            // followed by rows 1..3.
            Assert.Equal(new byte[] { 3, 1, 2, 3 }, stored.Skip(9).ToArray());

            IMessage loaded = factory.LoadMessage(new MemoryStream(stored));
            Assert.Equal("alarm-action:arm-areas", loaded.Info.Id);
            Assert.Equal(3, loaded.Count);
            for (int i = 1; i <= 3; i++)
                Assert.Equal(i, loaded.GetProperty("area", i, typeof(int)));
        }

        [Fact]
        public void CommandWithoutRowsCarriesItsCodeAndLengthFromCreation()
        {
            IMessage command = factory.CreateMessage("time-date:record");
            command.SetProperty("year", 0, 2026);
            command.SetProperty("second", 0, 59);

            byte[] payload = Store(command).Skip(8).ToArray();

            // The length byte counts only what follows the code and itself.
            Assert.Equal(payload.Length - 2, payload[1]);
            IMessage loaded = factory.LoadMessage(new MemoryStream(Store(command)));
            Assert.Equal("time-date:record", loaded.Info.Id);
            Assert.Equal(2026, loaded.GetProperty("year", 0, typeof(int)));
            Assert.Equal(59, loaded.GetProperty("second", 0, typeof(int)));
        }

        [Fact]
        public void ReplyIsReadByNameAtHeaderAndRowIndexes()
        {
            // zone-status:response: zone 300 (2 bytes), then rows of status, alarm-reported bit, latched-state, current-state.
            IMessage reply = Load(0x28, 10, 0x01, 0x2C, 4, 1, 2, 3, 5, 0, 0, 1);

            Assert.Equal("zone-status:response", reply.Info.Id);
            Assert.Equal(2, reply.Count);
            Assert.Equal(PropertyStatus.Ok, reply.GetPropertyStatus("zone", 0));
            Assert.Equal(300, reply.GetProperty("zone", 0, typeof(int)));
            Assert.Equal(4, reply.GetProperty("status", 1, typeof(int)));
            Assert.Equal(true, reply.GetProperty("alarm-reported", 1, typeof(bool)));
            Assert.Equal(false, reply.GetProperty("alarm-reported", 2, typeof(bool)));
            Assert.Equal(1, reply.GetProperty("current-state", 2, typeof(int)));
        }

        [Fact]
        public void InboundEventAndStatusFrameAreIdentifiedByLoadMessage()
        {
            // The code is 0x89 and the length is 9. The zone is the last byte, 42.
            IMessage zoneAlarm = Load(0x89, 9, 0x07, 0xEA, 12, 18, 10, 30, 5, 0x00, 42);
            Assert.Equal("change-of-state:zone-in-alarm", zoneAlarm.Info.Id);
            Assert.Equal(2026, zoneAlarm.GetProperty("year", 0, typeof(int)));
            Assert.Equal(42, zoneAlarm.GetProperty("zone", 0, typeof(int)));

            // A status frame is just one code byte, with no length byte.
            IMessage status = Load(8);
            Assert.Equal("status", status.Info.Id);
            Assert.Equal(8, status.GetProperty("code", 0, typeof(int)));
        }

        [Fact]
        public void BitFieldTakesTheIntegerTypesItsGetPropertyReturns()
        {
            IMessage command = factory.CreateMessage("alarm-action:arm-area");
            command.SetProperty("area.1", 0, 1L);
            // The setter takes a long, a short and a byte, and each is read back as a bool.
            command.SetProperty("area.2", 0, command.GetProperty("area.1", 0, typeof(short)));
            command.SetProperty("area.1", 0, (byte)0);

            Assert.Equal(false, command.GetProperty("area.1", 0, typeof(bool)));
            Assert.Equal(true, command.GetProperty("area.2", 0, typeof(bool)));
        }

        [Fact]
        public void UnknownMessageIdIsRefused()
        {
            var error = Assert.Throws<ArgumentException>(() => factory.CreateMessage("alarm-action:arm-zones"));
            Assert.Equal("id", error.ParamName);
        }

        byte[] Store(IMessage message)
        {
            using (var stream = new MemoryStream())
            {
                factory.StoreMessage(stream, message);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The second length byte is fixed at 0, so payloads must be at most 255 bytes long.
        /// </summary>
        IMessage Load(params byte[] payload)
        {
            int protocol = factory.Driver.ProtocolType;
            var frame = new byte[] { 0xAC, 0xE2, (byte)(protocol >> 24), (byte)(protocol >> 16), (byte)(protocol >> 8), (byte)protocol, 0, (byte)payload.Length };
            return factory.LoadMessage(new MemoryStream(frame.Concat(payload).ToArray()));
        }
    }
}
