using System;

namespace Ace.Communication
{
	public sealed partial class AtsCommunicationChannel
	{
		private sealed partial class ChannelHolder
		{
			/// <summary>
			/// Runs on the dispatcher thread; a host object that is no IComBuffer gives null.
			/// </summary>
			public void Wrap()
			{
				IComBuffer buffer = this.channel as IComBuffer;
				if (buffer != null)
					this.result = new AtsCommunicationChannel(buffer);
			}
		}

		private sealed partial class WriteState
		{
			/// <summary>
			/// Runs on the dispatcher thread; a failure is kept for the writing thread to throw.
			/// </summary>
			public void Execute()
			{
				try
				{
					this.owner.channel.WriteBuffer(this.count, this.bytes);
				}
				catch (Exception ex)
				{
					this.exception = ex;
				}
			}
		}
	}
}
