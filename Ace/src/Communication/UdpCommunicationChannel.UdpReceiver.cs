/*
 * One UdpClient per local port, shared by every channel that receives on that port. Each channel
 * subscribes under the address of its remote end, and a datagram goes to the channel subscribed
 * under its source address; datagrams from other addresses are dropped. The receive loop keeps one
 * BeginReceive outstanding until the client is closed with its last subscriber.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Ace.Communication
{
	public partial class UdpCommunicationChannel
	{
		private sealed partial class UdpReceiver
		{
			~UdpReceiver()
			{
				Dispose(false);
			}

			public static UdpReceiver Subscribe(int port, UdpCommunicationChannel channel)
			{
				lock (dictionary)
				{
					UdpReceiver receiver;
					if (!dictionary.TryGetValue(port, out receiver))
					{
						receiver = new UdpReceiver(port);
						dictionary.Add(port, receiver);
					}

					lock (receiver.subscribers)
					{
						IPAddress address = channel.GetRemoteAddress();
						WeakReference existing;
						if (receiver.subscribers.TryGetValue(address, out existing) && existing.Target != null)
							throw new InvalidOperationException(ErrorMessages.AlreadyOpened());
						receiver.subscribers[address] = new WeakReference(channel);
					}
					return receiver;
				}
			}

			public void Unsubscribe(UdpCommunicationChannel channel)
			{
				lock (dictionary)
				{
					bool empty;
					lock (this.subscribers)
					{
						IPAddress address = channel.GetRemoteAddress();
						WeakReference existing;
						if (this.subscribers.TryGetValue(address, out existing) && (existing.Target == channel || existing.Target == null))
							this.subscribers.Remove(address);
						empty = this.subscribers.Count == 0;
					}
					if (empty)
					{
						dictionary.Remove(this.port);
						Dispose();
					}
				}
			}

			public void Write(byte[] datagram, IPEndPoint endPoint)
			{
				this.client.Send(datagram, datagram.Length, endPoint);
			}

			private static void OnAsyncReceive(IAsyncResult result)
			{
				UdpReceiver receiver = ((WeakReference)result.AsyncState).Target as UdpReceiver;
				if (receiver != null)
					receiver.Receive(result);
			}

			private void Receive(IAsyncResult result)
			{
				IPEndPoint source = null;
				byte[] datagram = null;
				try
				{
					datagram = this.client.EndReceive(result, ref source);
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				catch (SocketException ex)
				{
					// A send to a closed port may come back here as a reset; the socket stays usable.
					ForwardToAll(ex);
				}

				if (datagram != null && source != null)
				{
					UdpCommunicationChannel channel = null;
					lock (this.subscribers)
					{
						WeakReference reference;
						if (this.subscribers.TryGetValue(source.Address, out reference))
							channel = reference.Target as UdpCommunicationChannel;
					}
					if (channel != null)
						channel.OnDatagramReceived(datagram);
				}

				try
				{
					this.client.BeginReceive(new AsyncCallback(OnAsyncReceive), this.weakReference);
				}
				catch (ObjectDisposedException)
				{
				}
				catch (SocketException ex)
				{
					ForwardToAll(ex);
				}
			}

			private void ForwardToAll(Exception exception)
			{
				WeakReference[] references;
				lock (this.subscribers)
				{
					references = new WeakReference[this.subscribers.Count];
					this.subscribers.Values.CopyTo(references, 0);
				}
				foreach (WeakReference reference in references)
				{
					UdpCommunicationChannel channel = reference.Target as UdpCommunicationChannel;
					if (channel != null)
						channel.ForwardException(exception);
				}
			}

			private void Dispose(bool disposing)
			{
				if (disposing)
					this.client.Close();
			}
		}
	}
}
