/*
 * Runs AtsClassicPanel against a UDP socket on loopback that plays the panel. Each test gets a
 * fresh fixture: the driver file is loaded from the solution tree, the peer socket is bound, a
 * free port is chosen for the panel's channel, and the panel is opened with a shared listener. The
 * helpers build panel frames with CRC and escaping (SendStatus, SendFrame, Send) and read host
 * frames back with the same checks (ReceiveFrame). Callbacks arrive on other threads, so tests
 * wait on the listener's blocking collections or on the call's wait handle with timeouts. Dispose
 * closes the panel before the peer.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ace;
using Ace.Ats;
using Ace.Communication;
using Xunit;

namespace MasterPanel.Tests.Ace.Panel
{
    /// <summary>
    /// The classic panel link over UDP on 127.0.0.1; a plain socket plays the panel's side of the
    /// framing (start byte 0x5E, 0x5E sent as 5E FF, two header bytes holding the 10-bit id, CRC-16
    /// 0xA001 low byte first).
    /// </summary>
    public sealed class AtsClassicPanelTests : IDisposable
    {
        const int PanelId = 5;
        /// <summary>
        /// The path is resolved once for the test class, by walking up from the test's output
        /// folder to the solution folder.
        /// </summary>
        static readonly string DriverPath = Path.Combine(FindRoot(), "DalvaVan.MasterPanel.Integration", "drivers", "ats.classic.drv");

        readonly IMessageFactory factory;
        readonly UdpClient peer;
        readonly int panelPort;
        readonly AtsClassicPanel panel;
        /// <summary>
        /// BlockingCollections let a test wait with a timeout for callbacks raised on other
        /// threads.
        /// </summary>
        readonly Listener listener = new Listener();

        public AtsClassicPanelTests()
        {
            using (var file = File.OpenRead(DriverPath))
                factory = global::Ace.Messages.MessageDriverLoader.LoadDriver(file).CreateFactory();

            peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // The timeout makes ReceiveFrame throw after 5 seconds instead of blocking the test
            // forever when no frame comes.
            peer.Client.ReceiveTimeout = 5000;
            // The probe binds port 0 to get a free port and releases it when disposed, so the
            // channel can then bind that port for the panel side.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                panelPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;

            var channel = new UdpCommunicationChannel();
            // The channel sends to the peer's port and receives on panelPort, which is where Send
            // addresses its datagrams.
            channel.Open("127.0.0.1", ((IPEndPoint)peer.Client.LocalEndPoint).Port, panelPort);
            // Without EventMessageFactory, unsolicited frames from the peer could not be turned
            // into messages for the event listener.
            panel = new AtsClassicPanel(ClassicAddressingMode.SixteenBit, PanelId) { EventMessageFactory = factory };
            panel.Open(channel, true);
            panel.AddListener(listener);
        }

        public void Dispose()
        {
            panel.Close();
            peer.Close();
        }

        [Fact]
        public void RequestGoesOutAsClassicFrameAndTheReplyCompletesEndSend()
        {
            IMessage request = factory.CreateMessage("connection-control:open-connection");
            request.SetProperty("password", 0, "1234");

            IAsyncResult call = panel.BeginSend(request, 3000, 0, null, null);
            byte[] frame = ReceiveFrame();

            // Bit 0x20 of the first header byte marks the frame as host-to-panel.
            Assert.Equal(0x20, frame[0] & 0x20);
            // The 10-bit id is split across the header bytes: id 5 has top bits 01 in byte 0 and 1
            // in byte 1, giving 1 + (1 << 2) = 5.
            Assert.Equal(PanelId, (frame[0] >> 6) + (frame[1] << 2));
            // The bytes between the 2 header bytes and the 2 CRC bytes are exactly the stored
            // payload.
            Assert.Equal(Payload(request), frame.Skip(2).Take(frame.Length - 4).ToArray());

            SendStatus(1);
            IMessage reply = panel.EndSend(call);

            Assert.Equal("status", reply.Info.Id);
            Assert.Equal(1, Convert.ToInt32(reply.GetProperty("code", 0, typeof(int))));
        }

        [Fact]
        public void FramesOfAnotherPanelOrWithABadCrcAreNotTakenAsTheReply()
        {
            IAsyncResult call = panel.BeginSend(factory.CreateMessage("connection-control:open-connection"), 3000, 0, null, null);
            ReceiveFrame();

            // This is a valid status frame with code 8 for panel 6 (header 0x88 0x01). Send adds a
            // correct CRC, so only the id is wrong.
            Send(new byte[] { (byte)(((PanelId + 1) & 3) << 6 | 8), (PanelId + 1) >> 2, 0, 0 });
            // The CRC bytes 12 34 are not computed, and the datagram is sent directly because Send
            // would overwrite them with a valid CRC.
            var badCrc = new byte[] { 0x5E, (byte)((PanelId & 3) << 6 | 8), PanelId >> 2, 0x12, 0x34 };
            peer.Send(badCrc, badCrc.Length, new IPEndPoint(IPAddress.Loopback, panelPort));
            // Neither frame completes the call within 500 ms, yet the later status reply still
            // does.
            Assert.False(call.AsyncWaitHandle.WaitOne(500));

            SendStatus(1);
            Assert.Equal(1, Convert.ToInt32(panel.EndSend(call).GetProperty("code", 0, typeof(int))));
        }

        [Fact]
        public void UnansweredRequestEndsInTimeoutAfterItsRetries()
        {
            // The call gets a 200 ms timeout and 1 retry.
            IAsyncResult call = panel.BeginSend(factory.CreateMessage("connection-control:open-connection"), 200, 1, null, null);

            Assert.True(call.AsyncWaitHandle.WaitOne(5000), "no completion");
            Assert.Throws<TimeoutException>(() => panel.EndSend(call));
            // The request went out once and once more for the retry.
            ReceiveFrame();
            ReceiveFrame();
        }

        [Fact]
        public void UnaskedFrameReachesTheEventListener()
        {
            // The frame has bit 0x20 clear and is not a reply to any request, so it goes to the
            // event listener.
            SendFrame(Payload(factory.CreateMessage("change-of-state:cpu-restart")));

            IMessage received;
            Assert.True(listener.Events.TryTake(out received, 5000), "no event");
            Assert.Equal("change-of-state:cpu-restart", received.Info.Id);
        }

        [Fact]
        public void ConnectionGoesUpOnTheFirstReplyAndDownWhenPingsAreNotAnswered()
        {
            IAsyncResult call = panel.BeginSend(factory.CreateMessage("connection-control:open-connection"), 3000, 0, null, null);
            ReceiveFrame();
            SendStatus(1);
            panel.EndSend(call);

            bool online;
            // The first answered request is what reports the link online.
            Assert.True(listener.States.TryTake(out online, 5000) && online, "not reported online");

            panel.PingSettings = new PingSettings(100, 200, 1);
            byte[] ping = ReceiveFrame();
            Assert.Equal(PanelId, (ping[0] >> 6) + (ping[1] << 2));
            // A ping is 4 bytes, header plus CRC, with no payload.
            Assert.Equal(4, ping.Length);

            Assert.True(listener.States.TryTake(out online, 5000) && !online, "not reported offline");
        }

        /// <summary>
        /// The message's bytes as Ace hands them to the framing: the stored form without its 8-byte
        /// AC E2 header.
        /// </summary>
        byte[] Payload(IMessage message)
        {
            using (var stream = new MemoryStream())
            {
                factory.StoreMessage(stream, message);
                return stream.ToArray().Skip(8).ToArray();
            }
        }

        /// <summary>Sends a four-byte status frame: the code in the low nibble of byte 0.</summary>
        void SendStatus(int code)
        {
            // Byte 0 carries the id's low 2 bits on top and the code in the low nibble, with bit
            // 0x20 clear. The last two zeros are the room Send fills with the CRC.
            Send(new byte[] { (byte)(((PanelId & 3) << 6) | code), PanelId >> 2, 0, 0 });
        }

        /// <summary>Sends a panel-to-host frame (bit 0x20 clear) with the payload.</summary>
        void SendFrame(byte[] payload)
        {
            var body = new byte[payload.Length + 4];
            // Byte 0 has bit 0x20 and the low nibble clear, so the frame reads as a panel frame
            // carrying a payload.
            body[0] = (byte)((PanelId & 3) << 6);
            body[1] = (byte)(PanelId >> 2);
            payload.CopyTo(body, 2);
            Send(body);
        }

        void Send(byte[] body)
        {
            // The CRC covers everything before the last two bytes and is written into the caller's
            // array, low byte first.
            int crc = Crc16(body, body.Length - 2);
            body[body.Length - 2] = (byte)crc;
            body[body.Length - 1] = (byte)(crc >> 8);

            var datagram = new MemoryStream();
            datagram.WriteByte(0x5E);
            foreach (byte b in body)
            {
                datagram.WriteByte(b);
                // Only body bytes are escaped; the leading start byte is written once, unescaped.
                if (b == 0x5E)
                    datagram.WriteByte(0xFF);
            }
            peer.Send(datagram.ToArray(), (int)datagram.Length, new IPEndPoint(IPAddress.Loopback, panelPort));
        }

        /// <summary>Receives one frame, checks start byte and CRC, and returns it unescaped.</summary>
        byte[] ReceiveFrame()
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            byte[] datagram = peer.Receive(ref from);
            Assert.Equal(0x5E, datagram[0]);

            var frame = new MemoryStream();
            for (int i = 1; i < datagram.Length; i++)
            {
                frame.WriteByte(datagram[i]);
                if (datagram[i] == 0x5E)
                    Assert.Equal(0xFF, datagram[++i]);
            }
            byte[] result = frame.ToArray();
            Assert.Equal(Crc16(result, result.Length - 2), result[result.Length - 2] | (result[result.Length - 1] << 8));
            return result;
        }

        static int Crc16(byte[] data, int count)
        {
            // The parameters are initial value 0xFFFF, reflected polynomial 0xA001, LSB first, and
            // no final XOR.
            int crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // If no folder up the tree has the solution file, GetDirectoryName reaches null and
            // Path.Combine throws, which fails the test instead of looping.
            while (!File.Exists(Path.Combine(dir, "MasterPanel.sln")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        sealed class Listener : IConnectionStateListener, IEventListener, IExceptionListener
        {
            public readonly BlockingCollection<bool> States = new BlockingCollection<bool>();
            public readonly BlockingCollection<IMessage> Events = new BlockingCollection<IMessage>();

            public void ConnectionState(ISender device, bool online)
            {
                States.Add(online);
            }

            public bool Received(ISender device, IMessage message)
            {
                Events.Add(message);
                // Returning true reports the event as accepted.
                return true;
            }

            public void ExceptionRaised(ISender device, Exception exception)
            {
            }
        }
    }
}
