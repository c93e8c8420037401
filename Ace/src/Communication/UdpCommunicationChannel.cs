/*
 * Exchanges UDP datagrams with one remote endpoint. Open resolves the host, keeps the first
 * address and subscribes to a UdpReceiver for the receive port; receivers are kept per port in a
 * static dictionary. Incoming datagrams reach DataReceived through OnDatagramReceived. Writes go
 * out through the same receiver to the stored endpoint.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Ace.Communication
{
	public partial class UdpCommunicationChannel: AbstractCommunicationChannel
	{
		public																				UdpCommunicationChannel()
		{
		}

		private	UdpReceiver																	server							= null;
		private IPEndPoint																	endPoint						= null;
		private object																		syncLock						= new object();

		internal IPAddress																	GetRemoteAddress()
		{
			// Valid only after Open has set the endpoint.
			return this.endPoint.Address;
		}

		public override void																Write(byte[] buffer, int offset, int count)
		{
			lock (this.syncLock)
			{
				if (this.server == null)
					throw new IOException(ErrorMessages.NotOpened());

				// Sends a copy of just the requested slice.
				byte[] @new = new byte[count];
				Buffer.BlockCopy(buffer, offset, @new, 0, count);

				this.server.Write(@new, this.endPoint);
			}
		}

		public void																			Open(string hostName, int destinationPort, int receivePort)
		{
			IPAddress address = Dns.GetHostAddresses(hostName)[0];

			this.endPoint = new IPEndPoint(address, destinationPort);

			lock (this.syncLock)
			{
				if (this.server != null)
					throw new InvalidOperationException(ErrorMessages.AlreadyOpened());

				this.server = UdpReceiver.Subscribe(receivePort, this);
			}
		}

		public void																			Close()
		{
			// The unlocked check is a shortcut; the field is read again under the lock, so only
			// one caller unsubscribes.
			if (this.server != null)
			{
				lock (this.syncLock)
				{
					UdpReceiver server = this.server;
					if (server != null)
					{
						this.server = null;
						server.Unsubscribe(this);
					}
				}
			}
		}

		internal void																		OnDatagramReceived(byte[] data)
		{
			DataReceived(data, 0, data.Length);
		}

		protected override void																Dispose(bool explicitDispose)
		{
			try
			{
				// Dispose ends the subscription, and Close does nothing if it is already ended.
				if (explicitDispose)
					Close();
			}
			finally
			{
				base.Dispose(explicitDispose);
			}
		}

		private sealed partial class UdpReceiver: IDisposable
		{
			private readonly int															port;
			private readonly WeakReference													weakReference;
			private readonly UdpClient														client;
			/// <summary>
			/// Subscribers are keyed by remote address and held weakly, so the receiver does not
			/// keep a channel alive.
			/// </summary>
			private readonly IDictionary<IPAddress, WeakReference>							subscribers				= new Dictionary<IPAddress, WeakReference>();

			private static readonly IDictionary<int, UdpReceiver>							dictionary				= new Dictionary<int, UdpReceiver>();

			public																			UdpReceiver(int port)
			{
				this.port										= port;
				this.weakReference								= new WeakReference(this);
				this.client										= new UdpClient(this.port);

				// Starts receiving at once, passing the receiver's weak reference as the async
				// state.
				client.BeginReceive(new AsyncCallback(OnAsyncReceive), this.weakReference);
			}

			public void																			Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}
	}
}
