/*
 * Wraps a TCP socket as a channel: each constructor connects or adopts a socket and starts a
 * receive loop that passes each filled part of the 4096-byte buffer to DataReceived and then
 * rearms.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Ace.Communication
{
	public class TcpCommunicationChannel: AbstractCommunicationChannel
	{
		public TcpCommunicationChannel(IPAddress address, int port)
		{
			this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			try
			{
				this.socket.Connect(address, port);
			}
			catch
			{
				// A failed connect disposes the socket before rethrowing, so it is not left open.
				this.socket.Dispose();
				throw;
			}

			OnAsyncReceive();
		}

		public TcpCommunicationChannel(string host, int port)
		{
			this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			try
			{
				this.socket.Connect(host, port);
			}
			catch
			{
				this.socket.Dispose();
				throw;
			}

			OnAsyncReceive();
		}

		public TcpCommunicationChannel(Socket socket)
		{
			this.socket = socket;

			OnAsyncReceive();
		}

		private readonly byte[]											buffer					= new byte[4096];
		private readonly Socket											socket;

		public override void												Write(byte[] buffer, int offset, int count)
		{
			this.socket.Send(buffer, offset, count, SocketFlags.None);
		}

		protected override void												Dispose(bool explicitDispose)
		{
			try
			{
				if (explicitDispose)
					this.socket.Dispose();
			}
			finally
			{
				base.Dispose(explicitDispose);
			}
		}

		private void													OnAsyncReceive(IAsyncResult result)
		{
			try
			{
				int read = this.socket.EndReceive(result);
				// Zero bytes means the peer closed the connection, and the loop ends without
				// rearming.
				if (read == 0)
					return;
				if (read > 0)
					DataReceived(this.buffer, 0, read);

				// Rearmed only after DataReceived returns, because the next receive reuses the
				// same buffer.
				OnAsyncReceive();
			}
			catch (Exception ex)
			{
				// Any error ends the loop and is reported through ForwardException.
				ForwardException(ex);
			}
		}

		private void													OnAsyncReceive()
		{
			this.socket.BeginReceive(this.buffer, 0, this.buffer.Length, SocketFlags.None, new AsyncCallback(OnAsyncReceive), this.socket);
		}				
	}
}
