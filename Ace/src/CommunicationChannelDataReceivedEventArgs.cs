using System;

namespace Ace
{
	/// <summary>
	/// Provides data for the <see cref="ICommunicationChannel.DataReceived"/> event.
	/// </summary>
	public class CommunicationChannelDataReceivedEventArgs : EventArgs
	{
		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="buffer">The byte array received.</param>
		/// <param name="offset">The offset of the first byte received in the specified byte array.</param>
		/// <param name="count">The number of bytes received.</param>
		public CommunicationChannelDataReceivedEventArgs(byte[] buffer, int offset, int count)
		{
			this.buffer = buffer;
			this.offset = offset;
			this.count = count;
		}

		/// <summary>
		/// Gets the byte array received.
		/// </summary>
		/// <value>The byte array.</value>
		public byte[] Buffer
		{
			get { return buffer; }
		}

		/// <summary>
		/// Gets the offset of the first byte received in the specified byte array.
		/// </summary>
		/// <value>The offset.</value>
		public int Offset
		{
			get { return offset; }
		}

		/// <summary>
		/// Gets the number of bytes received.
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			get { return count; }
		}

		private byte[] buffer;
		private int offset;
		private int count;
	}
}
