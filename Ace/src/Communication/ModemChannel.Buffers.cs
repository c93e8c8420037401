/*
 * The two scanners of ModemChannel. EscapeMatcher watches on-line data for "NO CARRIER" and the
 * byte that ends it, also across reads. DataBuffer collects a modem response line up to its CR,
 * leaving out line feeds.
 */
namespace Ace.Communication
{
	public partial class ModemChannel
	{
		private sealed partial class EscapeMatcher
		{
			/// <summary>
			/// Returns the index just past the byte that follows "NO CARRIER", or -1 when the data
			/// holds no complete match (a partial one is kept for the next call).
			/// </summary>
			internal int Match(byte[] buffer, int offset, int count)
			{
				for (int i = offset; i < offset + count; ++i)
				{
					byte value = buffer[i];
					if (this.index == noCarrierSequence.Length)
					{
						this.index = 0;
						return i + 1;
					}
					if (value == noCarrierSequence[this.index])
						this.index++;
					else
						this.index = value == noCarrierSequence[0] ? 1 : 0;
				}
				return -1;
			}

			internal void Reset()
			{
				this.index = 0;
			}
		}

		private sealed partial class DataBuffer
		{
			internal void Reset()
			{
				this.start = 0;
				this.end = 0;
				this.cr = 0;
			}

			/// <summary>
			/// Adds bytes up to the first CR; returns the index just past it, or -1 when none came.
			/// Bytes beyond the buffer's size are dropped.
			/// </summary>
			internal int Receive(byte[] data, int offset, int count)
			{
				for (int i = offset; i < offset + count; ++i)
				{
					byte value = data[i];
					if (value == 13)
					{
						this.cr = this.end;
						return i + 1;
					}
					if (value != 10 && this.end < this.buffer.Length)
						this.buffer[this.end++] = value;
				}
				return -1;
			}

			/// <summary>
			/// The line ended by the last CR; the buffer then starts the next line.
			/// </summary>
			internal byte[] GetBytes()
			{
				byte[] line = new byte[this.cr - this.start];
				System.Buffer.BlockCopy(this.buffer, this.start, line, 0, line.Length);
				Reset();
				return line;
			}
		}
	}
}
