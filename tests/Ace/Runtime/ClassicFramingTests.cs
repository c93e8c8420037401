/*
 * Tests the classic framing pieces directly, without sockets. PanelFrame builds panel-to-host wire
 * frames, with header id bits, CRC from the library's Crc32 helper and 5E FF escaping. These
 * frames are fed to FrameAssembler or to PingChannel.OnDataReceived. Outcome and Pending attach a
 * KeepAliveTimer to a channel, so each test can tell whether a frame completed the request with a
 * payload or whether the request ran out with a null reply. The remaining tests check host frames
 * from FrameEncoder, the KeepAliveTimer's single completion, and encode errors from the session
 * types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace MasterPanel.Tests.Ace.Runtime
{
    /// <summary>
    /// Classic framing: FrameEncoder builds host frames, PingChannel (through FrameAssembler)
    /// reassembles panel frames and hands the payload of its own panel to the pending request.
    /// </summary>
    public sealed class ClassicFramingTests
    {
        static int Crc(byte[] data, int count)
        {
            // This is the same 0xA001 CRC over the first count bytes, computed by the code under
            // test.
            return Crc32.ComputeCrcRange(0xA001, data, 0, count);
        }

        /// <summary>
        /// A panel-to-host frame: id in the two header bytes, payload, CRC low byte first, 0x5E
        /// doubled as 5E FF, start byte in front.
        /// </summary>
        static byte[] PanelFrame(int id, params byte[] payload)
        {
            // For id 23 the header is 0xC0 0x05: the low 2 bits 11 sit on top of byte 0, and 23 >>
            // 2 = 5.
            return PanelFrame((byte)((id & 3) << 6), (byte)(id >> 2), payload);
        }

        static byte[] PanelFrame(byte header0, byte header1, byte[] payload)
        {
            var body = new List<byte> { header0, header1 };
            body.AddRange(payload);
            // The CRC covers both header bytes and the payload, before escaping.
            int crc = Crc(body.ToArray(), body.Count);
            body.Add((byte)crc);
            body.Add((byte)(crc >> 8));
            var wire = new List<byte> { 0x5E };
            foreach (byte b in body)
            {
                wire.Add(b);
                if (b == 0x5E) wire.Add(0xFF);
            }
            return wire.ToArray();
        }

        [Fact]
        public void HostFrameHasStartByteIdHeaderEscapedBodyAndCrc()
        {
            byte[] frame = FrameEncoder.BuildFrame(5, false, new byte[] { 0x25, 0x02, 0x5E, 0x00 });

            // The header is 0x60: id bits 0x40 plus direction bit 0x20, then 5 >> 2 = 1. The
            // payload's 0x5E is sent as 5E FF.
            Assert.Equal(new byte[] { 0x5E, 0x60, 0x01, 0x25, 0x02, 0x5E, 0xFF, 0x00 }, frame.Take(8).ToArray());
            byte[] unescaped = { 0x60, 0x01, 0x25, 0x02, 0x5E, 0x00 };
            // The CRC is computed over the unescaped header and body, so the 0xFF escape byte does
            // not enter it.
            int crc = Crc(unescaped, unescaped.Length);
            Assert.Equal(new[] { (byte)crc, (byte)(crc >> 8) }, frame.Skip(8).ToArray());
        }

        [Fact]
        public void KeepAlivePollCarriesModeAndEmergencyBits()
        {
            Assert.Equal(new byte[] { 0x5E, 0x63, 0x01, 0xE8, 0x80 }, FrameEncoder.BuildMessage(5, false, true, true));
            // With id 0 there are no id bits, so byte 1 holds only the direction bit 0x20 plus
            // 0x10 and 0x04 from the flags given here.
            Assert.Equal(0x20 | 0x10 | 0x04, FrameEncoder.BuildMessage(0, true, false, false)[1]);
        }

        [Fact]
        public void AssemblerUndoesEscapingAndStartsOverOnANewStartByte()
        {
            var assembler = new FrameAssembler(2);
            // The payload ends in 5E 5E, so the wire carries 5E FF 5E FF and the assembler must
            // undo both escapes.
            byte[] wire = PanelFrame(23, 0x10, 0x02, 0x5E, 0x5E);
            // Noise and a cut-off frame before it are dropped by the next start byte.
            foreach (byte b in new byte[] { 0x01, 0x5E, 0xC0, 0x05 }.Concat(wire))
                assembler.PushByte(b);

            Assert.True(assembler.HasCompleteFrame());
            byte[] frame = assembler.TakeFrame();
            // The cut-off frame had the same header C0 05. The result still holds only the full
            // frame's bytes, because its start byte began a new frame.
            Assert.Equal(new byte[] { 0xC0, 0x05, 0x10, 0x02, 0x5E, 0x5E }, frame.Take(6).ToArray());
            // A stray byte with no start byte in front does not produce a frame.
            Assert.False(assembler.PushByte(0x00));
        }

        sealed class Outcome
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public byte[] Reply;

            /// <summary>
            /// The scheduler arms the timer at once; it does not send anything.
            /// </summary>
            public void Scheduler(object state, Action<object> arm, object timer)
            {
                arm(timer);
            }

            /// <summary>
            /// Reply stays null when the request ends by timeout or error, which is how the tests
            /// tell a match from no match.
            /// </summary>
            public void Handler(object state, byte[] reply, Exception error)
            {
                Reply = reply;
                Done.Set();
            }
        }

        static Outcome Pending(PingChannel channel)
        {
            var outcome = new Outcome();
            // The channel gets the request before Start, so frames delivered right after Pending
            // returns find it.
            var request = new KeepAliveTimer(1000, 0, outcome.Scheduler, outcome.Handler, null);
            channel.SetPendingRequest(request);
            request.Start();
            return outcome;
        }

        [Fact]
        public void ReplyOfTheOwnPanelCompletesThePendingRequestWithItsPayload()
        {
            // The second argument is the panel id that frames must carry, here matching
            // PanelFrame(23, ...).
            var channel = new PingChannel(0, 23);
            Outcome outcome = Pending(channel);
            byte[] wire = PanelFrame(23, 0x10, 0x02, 0x5E, 0x01);

            // Split delivery: the frame is rebuilt across reads.
            channel.OnDataReceived(wire, 0, 3);
            // The first call ends inside the header, so the assembler must keep partial state
            // between calls.
            channel.OnDataReceived(wire, 3, wire.Length - 3);

            Assert.True(outcome.Done.WaitOne(10000));
            // The reply is the payload only, unescaped and without header or CRC.
            Assert.Equal(new byte[] { 0x10, 0x02, 0x5E, 0x01 }, outcome.Reply);
        }

        [Fact]
        public void StatusFrameBecomesItsLowNibble()
        {
            var channel = new PingChannel(0, 5);
            Outcome outcome = Pending(channel);
            // Header 0x43 0x01 is id 5 (low bits 01 on top, 1 << 2) with 3 in the low nibble, and
            // the frame has no payload.
            byte[] wire = PanelFrame(0x40 | 0x03, 0x01, new byte[0]);

            channel.OnDataReceived(wire, 0, wire.Length);

            Assert.True(outcome.Done.WaitOne(10000));
            Assert.Equal(new byte[] { 0x03 }, outcome.Reply);
        }

        [Fact]
        public void FramesOfOtherPanelsBadCrcOrHostDirectionAreDropped()
        {
            var channel = new PingChannel(0, 5);
            Outcome outcome = Pending(channel);

            byte[] otherPanel = PanelFrame(6, 0x10, 0x00);
            byte[] badCrc = PanelFrame(5, 0x10, 0x00);
            // Flipping bit 0 of the last byte changes the CRC high byte, so the check fails.
            badCrc[badCrc.Length - 1] ^= 0x01;
            // A host frame has bit 0x20 set, so even with the right id it is not a reply.
            byte[] fromHost = FrameEncoder.BuildFrame(5, false, new byte[] { 0x10, 0x00 });
            foreach (byte[] wire in new[] { otherPanel, badCrc, fromHost })
                channel.OnDataReceived(wire, 0, wire.Length);

            // Nothing matched: the request runs into its timeout with no reply.
            Assert.True(outcome.Done.WaitOne(10000));
            // The wait ends because the 1000 ms timeout fired, and a null reply shows none of the
            // three frames was taken.
            Assert.Null(outcome.Reply);
        }

        [Fact]
        public void FinishedWaitCallsBackOnceAndSendsNoMoreTries()
        {
            int calls = 0, tries = 0;
            var request = new KeepAliveTimer(50, 2, (state, arm, timer) => { tries++; arm(timer); }, (state, reply, error) => calls++, null);

            // Only the first completion counts: the later Fail must not call back again.
            request.Complete(null);
            request.Fail(new TimeoutException());
            request.Start();
            // 300 ms leaves room for several 50 ms waits, so any try Start might still schedule
            // would have been counted.
            Thread.Sleep(300);

            Assert.Equal(1, calls);
            Assert.Equal(0, tries);
        }

        [Fact]
        public void DestinationThatCannotBeEncodedFailsTheRequestOnceWithoutSendingIt()
        {
            var sessions = new IChannel[]
            {
                new CommunicationSession(new PingChannel(0, 5), ChannelKind.RAS, 17),
                new EncodingChannel(new ChannelWriter(new PingChannel(0, 5)), ChannelKind.Broadcast, 0),
            };
            foreach (IChannel session in sessions)
            {
                var errors = new List<Exception>();
                // The callback must run exactly once, and before Terminate returns, since the
                // assertion follows at once.
                session.Terminate(new byte[] { 0x10, 0x00 }, 1000, 0, (reply, error) => errors.Add(error));
                Assert.IsType<ArgumentOutOfRangeException>(Assert.Single(errors));
            }
        }

        [Fact]
        public void EmptyMessageAndFullyTrimmedFrameGiveNoException()
        {
            // A null payload still yields the start byte and id header 5E 60 01.
            Assert.Equal(new byte[] { 0x5E, 0x60, 0x01 }, FrameEncoder.BuildFrame(5, false, null).Take(3).ToArray());
            // Stripping a frame that holds only two data bytes plus their CRC returns null rather
            // than throwing.
            Assert.Null(FrameCodec.StripChecksum(FrameCodec.AppendCrc(new byte[] { 0x01, 0x02 })));
            Assert.Equal(new byte[] { 0x7E, 0x04, 0x12, 0x7C, 0x01, 0x20 }, MessageCodec.Encode(ChannelKind.RAS, 3, true, null));
        }
    }
}
