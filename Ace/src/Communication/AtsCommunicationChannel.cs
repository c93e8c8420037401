/*
 * Wraps a buffer object as a channel whose work runs through one static WorkDispatcher. The
 * constructor creates a named manual-reset event, hands the name to the buffer and registers
 * AtsReadThreadProc against that event. Each read queues one chunk and one thread-pool item that
 * passes the chunk to DataReceived. Writes and the reset are posted to the dispatcher, and write
 * errors are rethrown to the caller.
 */
using System;
using System.Threading;

namespace Ace.Communication
{
	public sealed partial class AtsCommunicationChannel: AbstractCommunicationChannel
	{
		private static readonly ChannelKeyGenerator				eventNameGenerator = new ChannelKeyGenerator(StringTable.Get(-2024297302));
		private static readonly WorkDispatcher					atsDataReceivedDelegateFactory = new WorkDispatcher();

		private readonly string									eventName;
		private readonly EventWaitHandle						waitHandle;
		private readonly IComBuffer								channel;
		private readonly object									queueLock;
		private readonly System.Collections.Queue dataQueue;

		public static AtsCommunicationChannel									TryWrapChannel(object channel)
		{
			// Wrap fills result on the dispatcher; whatever it has set when Post returns is
			// returned, or null if it set nothing.
			ChannelHolder holder = new ChannelHolder();
			holder.channel = channel;
			holder.result = null;

			atsDataReceivedDelegateFactory.Post(new WorkDispatcher.WorkCallback(holder.Wrap));

			return holder.result;
		}

		private												AtsCommunicationChannel(IComBuffer channel)
		{
			this.eventName = eventNameGenerator.Next();
			this.waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, this.eventName);
			this.channel = channel;
			this.queueLock = new object();
			this.dataQueue = System.Collections.Queue.Synchronized(new System.Collections.Queue());

			channel.SetText(this.eventName);

			atsDataReceivedDelegateFactory.WaitFor(this.waitHandle, new WorkDispatcher.WorkCallback(AtsReadThreadProc));
		}

		private static void										AtsReadThreadProc(object sender)
		{
			AtsCommunicationChannel _this = sender as AtsCommunicationChannel;

			if (_this == null)
				return;

			try
			{
				// One work item is queued per chunk and the lock runs deliveries one at a time;
				// each item takes the oldest chunk, so data keeps its read order even if pool
				// threads start out of order.
				lock (_this.queueLock)
				{
					byte[] data = _this.dataQueue.Dequeue() as byte[];

					_this.DataReceived(data, 0, data.Length);
				}
			}
			catch (Exception ex)
			{
				_this.ForwardException(ex);
			}
		}

		private void											AtsReadThreadProc()
		{
			byte[] buffer = new byte[1024];
			int read = 0;

			try
			{
				this.channel.ReadBuffer(buffer.Length, buffer, out read);
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				this.ForwardException(ex);
			}

			if (read == 0)
				return;

			// Trims the buffer to the bytes read, e.g. 37 of 1024 leaves a 37-byte array.
			Array.Resize(ref buffer, read);

			this.dataQueue.Enqueue(buffer);

			ThreadPool.QueueUserWorkItem(new WaitCallback(AtsReadThreadProc), this);
		}

		public override void									Write(byte[] buffer, int offset, int count)
		{
			WriteState state = new WriteState();
			state.owner = this;
			state.count = count;
			state.bytes = new byte[state.count];
			Buffer.BlockCopy(buffer, offset, state.bytes, 0, state.count);

			state.exception = null;

			atsDataReceivedDelegateFactory.Post(new WorkDispatcher.WorkCallback(state.Execute));

			if (state.exception != null)
			{
				// Binds a no-argument method, named by a string table entry, on the caught
				// exception; a failed bind returns null and the call is skipped.
				Delegate preserveStackTrace = Delegate.CreateDelegate(typeof(ThreadStart), state.exception, StringTable.Get(-2024297822), false, false);
				if (preserveStackTrace != null)
					preserveStackTrace.DynamicInvoke(new object[0]);

				throw state.exception;
			}
		}

		protected override void									Dispose(bool explicitDispose)
		{
			try
			{
				if (explicitDispose)
				{
					// base.Dispose in the finally runs even if the wait, the reset or the close
					// throws.
					atsDataReceivedDelegateFactory.WaitFor(this.waitHandle);

					atsDataReceivedDelegateFactory.Post(delegate ()
					{
						this.channel.Reset();
					});

					this.waitHandle.Close();
				}
			}
			finally
			{
				base.Dispose(explicitDispose);
			}
		}

		private sealed partial class							ChannelHolder
		{
			public AtsCommunicationChannel						result;
			public object										channel;
		}

		private sealed partial class							WriteState
		{
			/// <summary>
			/// Carries a private copy of the bytes to Execute and any exception back to Write.
			/// </summary>
			public int											count;
			public byte[]										bytes;
			public Exception									exception;
			public AtsCommunicationChannel						owner;
		}
	}
}
