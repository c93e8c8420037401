/*
 * Checks UdpCommunicationChannel against plain UdpClient peers bound on loopback addresses. Each
 * test picks a local port and opens one or more channels on it, with a peer's address and port as
 * the remote end. A Listener is attached to each channel and queues every delivered datagram,
 * which the test thread takes with a timeout. The tests cover delivery and writes on one channel,
 * filtering by sender address when two channels share a port, refusal of a second channel for the
 * same address, and release of the port once its last channel closes.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Ace;
using Ace.Communication;
using Xunit;

namespace MasterPanel.Tests.Ace.Runtime
{
    /// <summary>
    /// UdpCommunicationChannel on 127.0.0.x: datagrams reach the listener of the channel whose
    /// remote address sent them, and writes go to the remote end.
    /// </summary>
    public sealed class UdpChannelTests
    {
        /// <summary>
        /// Collects datagrams into a blocking queue so the test thread can wait for them; reported
        /// errors are ignored.
        /// </summary>
        sealed class Listener : ICommunicationChannelListener
        {
            public readonly BlockingCollection<byte[]> Data = new BlockingCollection<byte[]>();

            public void OnData(object sender, CommunicationChannelDataReceivedEventArgs e)
            {
                // Copies only the Count bytes starting at Offset, so each queued array is exactly
                // the datagram: Offset 2 and Count 3 in a 10-byte buffer give a 3-byte array.
                var copy = new byte[e.Count];
                Buffer.BlockCopy(e.Buffer, e.Offset, copy, 0, e.Count);
                Data.Add(copy);
            }

            public void OnError(object sender, UnhandledExceptionEventArgs e)
            {
            }

            /// <summary>
            /// Waits up to timeout milliseconds and returns null when nothing arrived, which lets a
            /// test assert that no datagram came.
            /// </summary>
            public byte[] Next(int timeout)
            {
                byte[] data;
                return Data.TryTake(out data, timeout) ? data : null;
            }
        }

        /// <summary>
        /// Binds a throwaway socket to loopback port 0 so the OS picks a free port, reads that
        /// port, and releases it on dispose so the channel can bind it.
        /// </summary>
        static int FreePort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        static UdpClient Peer(string address)
        {
            var peer = new UdpClient(new IPEndPoint(IPAddress.Parse(address), 0));
            // With a receive timeout, peer.Receive throws a SocketException after three seconds
            // instead of blocking the test forever when no write arrives.
            peer.Client.ReceiveTimeout = 3000;
            return peer;
        }

        static int PortOf(UdpClient client)
        {
            return ((IPEndPoint)client.Client.LocalEndPoint).Port;
        }

        [Fact]
        public void DatagramSentToTheReceivePortReachesTheListenerAndWritesReachThePeer()
        {
            int port = FreePort();
            using (var peer = Peer("127.0.0.1"))
            using (var channel = new UdpCommunicationChannel())
            {
                var listener = new Listener();
                // Open takes the remote address and port first and the local port to listen on
                // last.
                channel.Open("127.0.0.1", PortOf(peer), port);
                Assert.True(channel.AddListener(listener));

                peer.Send(new byte[] { 0x5E, 0x40, 0x01 }, 3, new IPEndPoint(IPAddress.Loopback, port));
                Assert.Equal(new byte[] { 0x5E, 0x40, 0x01 }, listener.Next(3000));

                // Offset 1 and count 3 on {9,1,2,3,9} send only 1, 2 and 3, so the peer must see
                // neither 9.
                channel.Write(new byte[] { 9, 1, 2, 3, 9 }, 1, 3);
                IPEndPoint from = null;
                Assert.Equal(new byte[] { 1, 2, 3 }, peer.Receive(ref from));
                // The reply arrives from the port the channel listens on, so writes leave from
                // that same local port.
                Assert.Equal(port, from.Port);
            }
        }

        [Fact]
        public void ChannelsSharingAPortEachGetOnlyTheirOwnRemoteAddress()
        {
            int port = FreePort();
            using (var peerA = Peer("127.0.0.1"))
            using (var peerB = Peer("127.0.0.2"))
            using (var channelA = new UdpCommunicationChannel())
            using (var channelB = new UdpCommunicationChannel())
            {
                var listenerA = new Listener();
                var listenerB = new Listener();
                channelA.Open("127.0.0.1", PortOf(peerA), port);
                channelB.Open("127.0.0.2", PortOf(peerB), port);
                channelA.AddListener(listenerA);
                channelB.AddListener(listenerB);

                peerB.Send(new byte[] { 2 }, 1, new IPEndPoint(IPAddress.Loopback, port));
                peerA.Send(new byte[] { 1 }, 1, new IPEndPoint(IPAddress.Loopback, port));

                Assert.Equal(new byte[] { 1 }, listenerA.Next(3000));
                Assert.Equal(new byte[] { 2 }, listenerB.Next(3000));
                // A short wait that finds nothing queued confirms channelA received no second
                // datagram, so none of peerB's.
                Assert.Null(listenerA.Next(300));

                // A second channel for the same remote address on the port is refused.
                using (var duplicate = new UdpCommunicationChannel())
                    Assert.Throws<InvalidOperationException>(() => duplicate.Open("127.0.0.1", PortOf(peerA), port));
            }
        }

        [Fact]
        public void PortIsReleasedWithItsLastChannelAndCanBeOpenedAgain()
        {
            int port = FreePort();
            using (var peer = Peer("127.0.0.1"))
            {
                var first = new UdpCommunicationChannel();
                first.Open("127.0.0.1", PortOf(peer), port);
                // first is closed but never disposed, so Close alone has to free the port here,
                // because second binds the same port next.
                first.Close();
                // After Close, a write fails with IOException instead of being dropped.
                Assert.Throws<System.IO.IOException>(() => first.Write(new byte[1], 0, 1));

                using (var second = new UdpCommunicationChannel())
                {
                    var listener = new Listener();
                    second.Open("127.0.0.1", PortOf(peer), port);
                    second.AddListener(listener);
                    peer.Send(new byte[] { 7 }, 1, new IPEndPoint(IPAddress.Loopback, port));
                    Assert.Equal(new byte[] { 7 }, listener.Next(3000));
                }
            }
        }
    }
}
