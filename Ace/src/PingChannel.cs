/*
 * Drives polling of one panel over a serial line. PollingMode and RestartPing start a one-shot
 * timer; its tick takes a turn from the SerialDispatcher and starts a ping. The three-argument
 * send overload then either consumes that turn or releases it and reschedules. Incoming bytes pass
 * through FrameAssembler into EnqueueResponseFrame, which checks length, CRC and panel address
 * before dispatching. The received-frame override disposes the held turn, records the arrival tick
 * and may set the flag that makes the next built frame request the monitoring message count.
 */
using System;
using System.Threading;
using Ace;
using Ace.Ats;

internal sealed partial class PingChannel : ChannelHandlerBase
{
	/// <summary>
	/// Null accepts frames from any panel address, sends address 0 and makes GetSessionId fall back
	/// to defaultSessionId, which starts at -1.
	/// </summary>
	readonly int? panelId;
	IDisposable connection;
	IDisposable incomingConnection;
	/// <summary>
	/// Environment.TickCount of the last received frame, null until one arrives. Elapsed time is
	/// taken by subtraction, so it stays right across TickCount wrap-around.
	/// </summary>
	int? lastTickCount;
	readonly AtomicInt defaultSessionId = new AtomicInt(-1);
	readonly FrameAssembler inFrameBuilder = new FrameAssembler(2);
	readonly AtomicFlag requestMonitoringMessageCount = new AtomicFlag();
	/// <summary>
	/// Set when a polling mode is chosen and cleared once a ping starts; while it is set, the timer
	/// fires at once and sending is allowed straight away.
	/// </summary>
	readonly AtomicFlag connectionIsInitialized = new AtomicFlag();
	readonly AtomicInt pollingMode = new AtomicInt((int)ClassicPollingMode.None);
	readonly AtomicSlot<Timer> profiledTimers = new AtomicSlot<Timer>();
	readonly SerialDispatcher synchronizer = new SerialDispatcher();
	
	internal PingChannel(int portId, int? panelId) : base(portId)
	{
		this.panelId = panelId;
	}
	
	internal override ClassicPollingMode PollingMode
	{
		get
		{
			return (ClassicPollingMode)pollingMode.Get();
		}
		set
		{
			pollingMode.Set((int)value);
			// Setting None only stores the mode; any other mode forces an immediate ping.
			if (value != ClassicPollingMode.None)
			{
				connectionIsInitialized.Set(true);
				TryConnect();
			}
		}
	}
	
	internal override int GetSessionId()
	{
		return panelId ?? defaultSessionId.Get();
	}

	internal override void StorePendingFrame(byte[] message)
	{
		throw new NotSupportedException();
	}

	internal override byte[] TakePendingFrame()
	{
		throw new NotSupportedException();
	}
	
	internal override void SendMessage(byte[] frame, CompletionCallback completionUnit)
	{
		// Nothing is written here: the frame and callback go into a SendState whose OnTurn is queued,
		// so it runs in order with other queued actions.
		Action<IDisposable> commandAction = new SendState { Owner = this, Data = frame, Callback = completionUnit }.OnTurn;
		synchronizer.Enqueue(commandAction);
	}
	
	internal override void SendMessage(byte[] frame, byte[] nextFrame, CompletionCallback completionUnit)
	{
		// The callback gets null on both branches. If the ping period has not passed, the held
		// turn is disposed and a timer is set for the remainder.
		if (AreEnoughReceivedMessagesToSend())
		{
			ConsumeCommand();
		}
		else
		{
			IDisposable conn = connection;
			connection = null;
			if (conn != null)
				conn.Dispose();

			ScheduleTimer();
		}
		
		completionUnit(null);
	}
	
	internal override void SendMessage(Action<IDisposable> disposerAction)
	{
		synchronizer.Enqueue(disposerAction);
	}
	
	internal override void OnDataReceived(byte[] buffer, int offset, int count)
	{
		int last = offset + count;
		for (int i = offset; i < last; ++i)
		{
			inFrameBuilder.PushByte(buffer[i]);
			if (inFrameBuilder.HasCompleteFrame())
			{
				// The frame is taken and the assembler reset at once, because PushByte refuses
				// bytes while a complete frame is held.
				byte[] frame = inFrameBuilder.TakeFrame();
				inFrameBuilder.Reset();
				
				EnqueueResponseFrame(frame);
			}
		}
	}

	internal override byte[] CreateHandshakeFrame()
	{
		var pollingMode = (ClassicPollingMode)this.pollingMode.Get();
		bool monitoringAlarms = pollingMode == ClassicPollingMode.Alarm || pollingMode == ClassicPollingMode.Both;
		bool monitoringAccess = pollingMode == ClassicPollingMode.Access || pollingMode == ClassicPollingMode.Both;
		// Alarm and Access each turn on one monitoring bit and Both turns on the two; the
		// count-request flag is read through Exchange(false) as the frame is built.
		return FrameEncoder.BuildMessage(panelId ?? 0, requestMonitoringMessageCount.Exchange(false), monitoringAlarms, monitoringAccess);
	}

	internal override byte[] CreateFrameWithPayload(byte[] message)
	{
		return FrameEncoder.BuildFrame(panelId ?? 0, requestMonitoringMessageCount.Exchange(false), message);
	}

	internal override byte[] EncryptFrame(byte[] messageFrame)
	{
		return messageFrame;
	}
	
	protected internal override void RestartPing()
	{
		TryConnect();
	}
	
	protected internal override void SetBaseTerminateState(byte[] receivedFrame, bool disconnected)
	{
		IDisposable conn = incomingConnection;
		incomingConnection = null;
		conn.Dispose();
		
		if (receivedFrame != null)
		{
			// Every received frame, control or not, restarts the period checked in
			// AreEnoughReceivedMessagesToSend.
			lastTickCount = Environment.TickCount;
			
			if (IsControlFrame(receivedFrame))
			{
				IMessageFactory msgFactory = GetMessageFactory();
				if (msgFactory != null)
				{
					var msg = MessageCodec.Deserialize(msgFactory, receivedFrame);
					// When mu returns true for the decoded message, the next built frame asks for
					// the monitoring message count.
					if(msg != null && GetErrorHandler().DispatchMessage(msg))
						requestMonitoringMessageCount.Set(true);
				}
			}
		}

		if(disconnected)
			ScheduleTimer();
	}
	
	private bool AreEnoughReceivedMessagesToSend()
	{
		PingSettings ps = GetPingSettings();
		if (ps.IsDisabled)
			return false;

		// With mode None, the base activity tick counts; otherwise only received frames do.
		// Example: period 5000 ms, last frame 4000 ms ago gives 1000 > 0, so false.
		int? lastMsgTick = (ClassicPollingMode)pollingMode.Get() == ClassicPollingMode.None ? GetLastActivityTick() : lastTickCount;
		if (lastMsgTick == null || requestMonitoringMessageCount.IsSet() || connectionIsInitialized.IsSet())
			return true;
		
		return ps.PeriodMilliseconds - (Environment.TickCount - lastMsgTick.Value) <= 0;
	}
	
	private void ConsumeCommand()
	{
		try
		{
			incomingConnection = connection;
			connection = null;
			if (incomingConnection != null)
			{
				StartPing();
				connectionIsInitialized.Set(false);
			}
		}
		catch (Exception exc)
		{
			if(incomingConnection != null)
			{
				incomingConnection.Dispose();
				incomingConnection = null;
			}
			ScheduleTimer();
			GetErrorHandler().NotifyError(exc);
		}
	}

	private void TryConnect()
	{
		IDisposable disposable = null;
		try
		{
			disposable = synchronizer.TryAcquire();
			if(disposable != null)
			{
				InitializeTimer();
				ScheduleTimer();
			}
		}
		finally
		{
			if(disposable != null)
				disposable.Dispose();
		}
	}

	private void InitializeTimer()
	{
		profiledTimers.Set(null);
	}

	private void ScheduleTimer()
	{
		PingSettings ps = GetPingSettings();
		if (ps.IsDisabled)
			return;

		int period = ps.PeriodMilliseconds;
		int? lastTick = GetLastActivityTick();
		int dueTime = 0;
		// Delay is zero when nothing has been seen yet or a count request or new mode is pending.
		// Example: period 5000 ms, 1200 ms elapsed gives 3800 ms; 7000 ms elapsed clamps to 0.
		if (lastTick.HasValue && !requestMonitoringMessageCount.IsSet() && !connectionIsInitialized.IsSet())
		{
			int elapsed = Environment.TickCount - lastTick.Value;
			dueTime = Math.Max(0, period - elapsed);
		}

		// The single-argument Timer constructor passes the timer itself as state, which
		// OnTimerTick casts back; Timeout.Infinite makes it fire once.
		Timer timer = new Timer(OnTimerTick);
		profiledTimers.Set(timer);
		timer.Change(dueTime, Timeout.Infinite);
	}
	
	private void OnTimerTick(object disposable)
	{
		// Returns without pinging when the tt check on this timer fails or there is no channel.
		if(!profiledTimers.CompareAndSet((Timer)disposable, null) || GetChannel() == null)
			return;
		
		try
		{
			incomingConnection = synchronizer.TryAcquire();
			if(incomingConnection != null)
			{
				StartPing();
				connectionIsInitialized.Set(false);
			}
		}
		catch(Exception exc)
		{
			if(incomingConnection != null)
			{
				incomingConnection.Dispose();
				incomingConnection = null;
			}
			// After a failure a new timer keeps polling alive before the exception goes to the
			// error handler.
			ScheduleTimer();
			GetErrorHandler().NotifyError(exc);
		}
	}
	
	private void EnqueueResponseFrame(byte[] frame)
	{
		// Frames with fewer than two header bytes plus two CRC bytes are dropped.
		if(frame.Length < 4)
			return;
		
		// Frames with bit 5 of the first byte set are dropped.
		if((frame[0] & 32) != 0)
			return;
		
		// CRC-16 over all but the last two bytes, compared with the received value, which is
		// stored low byte first.
		int checkPoint = Crc32.ComputeCrcRange(0xA001, frame, 0, frame.Length - 2);
		int receivedCheck = (frame[frame.Length - 1] * 0x100) + frame[frame.Length - 2];
		if(checkPoint != receivedCheck)
			return;
			
		// Address is the top two bits of byte 0 plus byte 1 shifted left by two. Example: byte 0 =
		// 0xC0 and byte 1 = 5 give 3 + 20 = 23.
		int panelId = ((frame[0] >> 6) + (frame[1] << 2));
		if(this.panelId.HasValue && panelId != this.panelId.Value)
			return;
		
		byte[] message;
		// A nonzero low nibble is passed on alone as a one-byte status. Otherwise the payload is
		// everything between the two header bytes and the CRC.
		if((frame[0] & 15) != 0)
		{
			message = new byte[] { (byte)(frame[0] & 15) };
		}
		else
		{
			message = new byte[frame.Length - 4];
			Buffer.BlockCopy(src: frame, srcOffset: 2, dst: message, dstOffset: 0, count: message.Length);
		}
		DispatchData(message);
	}

	private sealed partial class SendState
	{
		public byte[] Data;
		public CompletionCallback Callback;
		public PingChannel Owner;
	}
}
