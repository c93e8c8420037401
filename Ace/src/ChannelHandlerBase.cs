/*
 * Base of the classic transports (PingChannel, PingingChannel2). It holds the attached channel, the
 * ping settings, the message factory, the listener dispatcher and the one pending request: a
 * KeepAliveTimer that the next received frame completes (DispatchData). Frames that arrive with no
 * request pending are unsolicited: they are split with FrameEncoder.DecodeFrames and handed to the
 * event listeners. StartPing writes the handshake frame with the ping timeout and retries; its
 * outcome reports the connection state, goes to SetBaseTerminateState and, after a reply, restarts
 * the ping period. Exchanges: SendMessage(frame, callback) opens one (waits for the sender's turn),
 * SendMessage(request, reply, callback) closes it, SendMessage(action) queues an action for a turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ace;
using Ace.Ats;

internal abstract class ChannelHandlerBase : ICommunicationChannelListener
{
	private readonly int id;
	private ICommunicationChannel channel;
	private bool ownsChannel;
	private long pingOption;
	private IMessageFactory messageFactory;
	private ListenerDispatcher errorHandler = ListenerDispatcher.GetDefault();
	private KeepAliveTimer pendingRequest;
	private KeepAliveTimer pingRequest;
	/// <summary>
	/// Environment.TickCount of the last frame written; only meaningful once activitySeen is set.
	/// </summary>
	private int lastActivityTick;
	private volatile bool activitySeen;

	protected ChannelHandlerBase(int id)
	{
		this.id = id;
	}

	#region Members of the transports

	internal abstract ClassicPollingMode PollingMode { get; set; }

	internal abstract int GetSessionId();

	internal abstract void StorePendingFrame(byte[] frame);

	internal abstract byte[] TakePendingFrame();

	/// <summary>
	/// Opens an exchange: the callback runs once the transport is free for the request.
	/// </summary>
	internal abstract void SendMessage(byte[] request, CompletionCallback callback);

	/// <summary>
	/// Closes an exchange with its reply (null when it failed) and releases the transport.
	/// </summary>
	internal abstract void SendMessage(byte[] request, byte[] reply, CompletionCallback callback);

	/// <summary>
	/// Queues an action that gets the transport's turn; it must dispose the token it is given.
	/// </summary>
	internal abstract void SendMessage(Action<IDisposable> action);

	internal abstract byte[] CreateHandshakeFrame();

	internal abstract byte[] CreateFrameWithPayload(byte[] payload);

	internal abstract byte[] EncryptFrame(byte[] frame);

	protected internal abstract void RestartPing();

	/// <summary>
	/// Ends a ping: reply is null when none came, and timedOut tells that the ping went unanswered.
	/// </summary>
	protected internal abstract void SetBaseTerminateState(byte[] reply, bool timedOut);

	internal virtual void AttachChannel(ICommunicationChannel channel, bool ownsChannel)
	{
		if (!channel.AddListener(this))
			throw new ArgumentException(ErrorMessages.ResourceText18());

		if (Interlocked.CompareExchange(ref this.channel, channel, null) != null)
		{
			channel.RemoveListener(this);
			throw new InvalidOperationException(ErrorMessages.ResourceText19());
		}

		this.ownsChannel = ownsChannel;
	}

	internal virtual void DetachChannel()
	{
		ICommunicationChannel detached = Interlocked.Exchange(ref channel, null);
		if (detached == null)
			return;

		detached.RemoveListener(this);
		if (ownsChannel && detached is IDisposable)
			((IDisposable)detached).Dispose();

		// A request still waiting ends with an error rather than waiting for its timeout.
		KeepAliveTimer request = Interlocked.Exchange(ref pendingRequest, null);
		if (request != null)
			ThreadPool.QueueUserWorkItem(AbortRequest, request);
	}

	protected internal virtual void WriteToChannel(byte[] buffer, int offset, int count)
	{
		ICommunicationChannel target = GetChannel();
		if (target == null)
			throw new InvalidOperationException(ErrorMessages.ResourceText11());

		lastActivityTick = Environment.TickCount;
		activitySeen = true;
		try
		{
			target.Write(buffer, offset, count);
		}
		catch (ObjectDisposedException error)
		{
			throw new IOException(ErrorMessages.ResourceText17(), error);
		}
	}

	/// <summary>
	/// Bytes read from the attached channel.
	/// </summary>
	internal virtual void OnDataReceived(byte[] buffer, int offset, int count)
	{
	}

	#endregion

	#region Settings

	internal PingSettings GetPingSettings()
	{
		return new PingSettings(Interlocked.Read(ref pingOption));
	}

	internal void SetPingSettings(PingSettings settings)
	{
		PingSettings previous = new PingSettings(Interlocked.Exchange(ref pingOption, settings.GetCompressedValue()));
		if (previous != settings && GetChannel() != null)
			RestartPing();
	}

	internal ListenerDispatcher GetErrorHandler()
	{
		return errorHandler;
	}

	internal void SetErrorHandler(ListenerDispatcher dispatcher)
	{
		errorHandler = dispatcher;
	}

	internal IMessageFactory GetMessageFactory()
	{
		return messageFactory;
	}

	internal void SetMessageFactory(IMessageFactory factory)
	{
		messageFactory = factory;
	}

	internal ICommunicationChannel GetChannel()
	{
		return channel;
	}

	/// <summary>
	/// Environment.TickCount of the last frame written, null before the first one.
	/// </summary>
	internal int? GetLastActivityTick()
	{
		return activitySeen ? lastActivityTick : null;
	}

	#endregion

	#region Requests and received frames

	/// <summary>
	/// Makes the request the one the next received frame completes.
	/// </summary>
	internal void SetPendingRequest(KeepAliveTimer request)
	{
		if (Interlocked.CompareExchange(ref pendingRequest, request, null) != null)
			throw new InternalErrorException(0xA70700);
	}

	internal void ClearPendingRequest(KeepAliveTimer request)
	{
		Interlocked.CompareExchange(ref pendingRequest, null, request);
	}

	/// <summary>
	/// Sends the handshake frame and waits for the reply with the ping timeout and retries. The
	/// caller holds the transport's turn; SetBaseTerminateState gives it back.
	/// </summary>
	internal void StartPing()
	{
		PingSettings settings = GetPingSettings();
		byte[] frame = EncryptFrame(CreateHandshakeFrame());
		KeepAliveTimer request = new KeepAliveTimer(settings.TimeoutMilliseconds, settings.Retries, SendPingFrame, OnPingCompleted, frame);
		pingRequest = request;
		SetPendingRequest(request);
		request.Start();
	}

	/// <summary>
	/// A frame from the panel, without header and CRC (or its one-byte status): it is the reply
	/// to the pending request, or else an unsolicited message for the event listeners.
	/// </summary>
	internal void DispatchData(byte[] data)
	{
		errorHandler.NotifyConnectionState(true);

		KeepAliveTimer request = Interlocked.Exchange(ref pendingRequest, null);
		if (request != null)
		{
			request.Complete(data);
			return;
		}

		IMessageFactory factory = GetMessageFactory();
		if (factory == null || !IsControlFrame(data))
			return;

		var messages = new List<IMessage>();
		try
		{
			FrameEncoder.DecodeFrames(factory, data, messages);
		}
		catch (Exception error)
		{
			errorHandler.NotifyError(error);
			return;
		}

		foreach (IMessage message in messages)
			if (message != null)
				errorHandler.DispatchMessage(message);
	}

	/// <summary>
	/// Decodes a message frame and hands it to the event listeners; true when one accepted it.
	/// </summary>
	internal bool TryHandleMessage(byte[] frame)
	{
		IMessageFactory factory = GetMessageFactory();
		if (factory == null)
			return false;

		IMessage message = MessageCodec.Deserialize(factory, frame);
		return message != null && errorHandler.DispatchMessage(message);
	}

	/// <summary>
	/// True for a frame that carries a message, false for a bare one-byte status.
	/// </summary>
	internal static bool IsControlFrame(byte[] frame)
	{
		return frame != null && frame.Length > 1;
	}

	/// <summary>
	/// True for a poll frame as CreateHandshakeFrame builds it: a start byte, then a header whose
	/// low nibble holds the poll mode.
	/// </summary>
	internal static bool IsHandshakeFrame(byte[] frame)
	{
		return frame != null && frame.Length >= 5 && frame[0] == 0x5E && (frame[1] & 0x0F) != 0;
	}

	#endregion

	#region ICommunicationChannelListener Members

	void ICommunicationChannelListener.OnData(object sender, CommunicationChannelDataReceivedEventArgs e)
	{
		OnDataReceived(e.Buffer, e.Offset, e.Count);
	}

	void ICommunicationChannelListener.OnError(object sender, UnhandledExceptionEventArgs e)
	{
		KeepAliveTimer request = Interlocked.Exchange(ref pendingRequest, null);
		if (request != null)
			request.Fail(e.ExceptionObject as Exception);
		else
			errorHandler.NotifyError(e.ExceptionObject as Exception);
	}

	#endregion

	private void SendPingFrame(object frame, Action<object> arm, object timer)
	{
		byte[] data = (byte[])frame;
		WriteToChannel(data, 0, data.Length);
		arm(timer);
	}

	private void OnPingCompleted(object frame, byte[] reply, Exception error)
	{
		ClearPendingRequest(Interlocked.Exchange(ref pingRequest, null));

		if (error != null)
			errorHandler.NotifyError(error);
		errorHandler.NotifyConnectionState(reply != null);

		SetBaseTerminateState(reply, reply == null);
		if (reply != null)
			RestartPing();
	}

	private static void AbortRequest(object request)
	{
		((KeepAliveTimer)request).Fail(new IOException(ErrorMessages.ResourceText17()));
	}
}
