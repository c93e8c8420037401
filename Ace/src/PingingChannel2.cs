/*
 * Implements a session that answers polls over a shared connection. It attaches to one
 * ChannelConnection, builds poll and payload frames carrying its local id, and decides when a
 * keep-alive poll is due. GetRemainingPingTime and SendPing share the immediate and period flags
 * with ResetPing and the reply path. Every frame built takes and clears the pending emergency
 * request. Ordinary sends are queued on the connection, while polls are written at once through
 * WriteToChannel.
 */
using System;
using System.IO;

using Ace;
using Ace.Ats;






/// <summary>
/// Транспорт, отвечающий на опрос через общий коммуникационный канал.
/// </summary>
internal sealed partial class PingingChannel2: ChannelHandlerBase
{

	#region Члены данных



	/// <summary>
	/// Sender identity packed into every frame header and also returned as the session id.
	/// </summary>
	private readonly int localId;

	/// <summary>
	/// Время (<see cref="Environment.TickCount"/>) последней отсылки опроса.
	/// </summary>

	private int lastPingTime;

	/// <summary>
	/// Handed to DrainPending when a reply is sent. It is cleared first, so each stored value is
	/// handed over at most once.
	/// </summary>
	private IDisposable pendingLock;

	/// <summary>
	/// Запрос перевода в состояние Emergency.
	/// </summary>

	private readonly AtomicFlag emergencyRequest = new AtomicFlag();

	/// <summary>
	/// Режим ответов на опрос.
	/// </summary>

	private readonly AtomicInt pollingMode = new AtomicInt(0);

	/// <summary>
	/// Соединение с общим коммуникационным каналом.
	/// </summary>

	private readonly AtomicSlot<ChannelConnection> connection = new AtomicSlot<ChannelConnection>();

	/// <summary>
	/// Признак истечения периода опроса.
	/// </summary>

	private readonly AtomicFlag periodExpired = new AtomicFlag();

	/// <summary>
	/// Признак отправки сообщения опросом.
	/// </summary>

	private readonly AtomicFlag immediatePing = new AtomicFlag();



	#endregion

	#region Конструирование

	internal PingingChannel2
	(
		int Id,
		int LpuId
	)
	: base(Id)
	{
		localId = LpuId;
	}

	#endregion

    #region ChannelHandlerBase Members

    internal override ClassicPollingMode PollingMode
	{
		get { return (ClassicPollingMode) pollingMode.Get(); }
		set {
			pollingMode.Set((int) value);
			// Setting any non-zero mode also flushes the connection's pending work; setting zero
			// only stores the value.
			if(value != 0) {
				ChannelConnection Ref = connection.Get();
				if(Ref != null) Ref.FlushPending();
			}
		}
	}

	internal override int GetSessionId
	(
	)
	{
		return localId;
	}

	internal override void StorePendingFrame
	(
		byte[] responseOrNull
	)
	{
		// This transport keeps no pending frame of its own, so both calls always throw.
		throw new NotSupportedException();
	}

	internal override byte[] TakePendingFrame
	(
	)
	{
		throw new NotSupportedException();
	}

	internal override void SendMessage
	(
		byte[] messageOrNull,
		CompletionCallback callback
	)
	{
		SendRequest LocalCallback = new SendRequest();
		LocalCallback.owner = this;
		LocalCallback.payload = messageOrNull;
		LocalCallback.callback = callback;

		ChannelConnection Ref = connection.Get();
		// Without a connection, the caller's callback gets the error synchronously. Otherwise the
		// request waits in the connection's handler queue and runs later.
		if(Ref == null) {
			LocalCallback.callback(new InvalidOperationException(ErrorMessages.ResourceText11()));
		} else {
			Action<IDisposable> ActionCallback = LocalCallback.Run;
			Ref.AddCloseHandler(ActionCallback);
		}
	}

	internal override void SendMessage
	(
		byte[] requestOrNull,
		byte[] messageOrNull,
		CompletionCallback callback
	)
	{
		// A non-null reply to a handshake frame asks the next SendPing for an immediate poll.
		if(messageOrNull != null && ChannelHandlerBase.IsHandshakeFrame(requestOrNull))	{
			immediatePing.Set(true);
		}

		ChannelConnection Ref = connection.Get();
		if(Ref == null) {
			callback(new InvalidOperationException(ErrorMessages.ResourceText11()));
			return;
		}
		IDisposable Lock = pendingLock;
		pendingLock = null;

		Ref.DrainPending(Lock);
		callback(null);
	}

	internal override void SendMessage
	(
		Action<IDisposable> actionCallback
	)
	{
		connection.Get().AddCloseHandler(actionCallback);
	}

	internal override byte[] CreateHandshakeFrame
	(
	)
	{
		// Alarm and Access each set their own flag, Both sets both, and any other mode sets
		// neither.
		ClassicPollingMode Mode = (ClassicPollingMode) pollingMode.Get();
		bool WithAlarm = (Mode == ClassicPollingMode.Alarm) ||
			(Mode == ClassicPollingMode.Both);
		bool WithAccess = (Mode == ClassicPollingMode.Access) ||
			(Mode == ClassicPollingMode.Both);
		// Exchange clears the emergency request, so it goes into exactly one built frame.
		bool EmergencyState = emergencyRequest.Exchange(false);
		return FrameEncoder.BuildMessage(
			localId, EmergencyState, WithAlarm, WithAccess);
	}

	internal override byte[] CreateFrameWithPayload
	(
		byte[] messageOrNull
	)
	{
		return FrameEncoder.BuildFrame(localId, emergencyRequest.Exchange(false), messageOrNull);
	}

	internal override byte[] EncryptFrame
	(
		byte[] responseOrNull
	)
	{
		return responseOrNull;
	}

	internal override void AttachChannel
	(
		ICommunicationChannel sharedChannel,
		bool takeChannelLock
	)
	{
		if(takeChannelLock) {
			// Only the non-locking attach is supported.
			throw new ArgumentException(ErrorMessages.ResourceText22(), StringTable.Get(-696836436));
		}

		// The lock makes the check and the store one step, so two concurrent attaches cannot both
		// succeed; a second attach throws.
		lock(connection) {
			if(connection.Get() != null) {
				throw new InvalidOperationException(ErrorMessages.ResourceText19());
			}
			connection.Set(ChannelConnection.GetOrCreate(sharedChannel, this));
		}
	}

	internal override void DetachChannel
	(
	)
	{
		// Exchange lets only one detach reach RemoveSession, so repeated calls do nothing.
		ChannelConnection Ref = connection.Exchange(null);
		if(Ref != null) Ref.RemoveSession(this);
	}

	#endregion

	#region Транспортные средства

	/// <summary>
	/// Возвращает оставшееся до отсылки опроса время в миллисекундах.
	/// </summary>
	/// <returns>
	/// -1, если канал не подключен или опрос выключен, в противном случае >= 0.
	/// </returns>

	internal int GetRemainingPingTime
	(
	)
	{
		if(connection.Get() == null) return -1;
		PingSettings Mode = GetPingSettings();
		if(Mode.IsDisabled) return -1;
		// A pending immediate or expired-period request means a poll is due now.
		if(immediatePing.IsSet() || periodExpired.IsSet()) return 0;

		int Elapsed = Environment.TickCount - lastPingTime;
		int Period = Mode.PeriodMilliseconds;
		// Example: with period 5000 and the last ping at tick 1000, tick 3500 returns 2500. At
		// tick 7000 elapsed is 6000, so the expired flag is set and 0 is returned. A negative
		// elapsed value is treated as expired too.
		if(Elapsed < 0 || Elapsed > Period) {
			periodExpired.Set(true);
			return 0;
		}
		return Period - Elapsed;
	}

	/// <summary>
	/// Отсылает опрос, если он требуется, и возвращает таймаут сервиса опроса
	/// в миллисекундах.
	/// </summary>
	/// <returns>-1, если опрос не требуется или выключен.</returns>

	internal int SendPing
	(
	)
	{
		if(connection.Get() == null) return -1;
		// Both flags are consumed before the settings are checked, so a request made while polling
		// is disabled is dropped rather than kept.
		bool ImmediateRequest = immediatePing.Exchange(false);
		bool PeriodRequest = periodExpired.Exchange(false);
		if(!ImmediateRequest && !PeriodRequest) return -1;

		PingSettings Mode = GetPingSettings();
		if(Mode.IsDisabled) return -1;

		int Timeout = Mode.TimeoutMilliseconds;
		byte[] RequestOrNull = CreateHandshakeFrame();
		// The time is recorded before the write, so a failed write still restarts the period.
		lastPingTime = Environment.TickCount;
		WriteToChannel(RequestOrNull, 0, RequestOrNull.Length);
		return Timeout;
	}

	/// <summary>
	/// Запрос перевода в состояние Emergency с немедленной отсылкой опроса.
	/// </summary>

	internal void ResetPing
	(
	)
	{
		// CompareAndSet leaves an already pending emergency request as it is.
		emergencyRequest.CompareAndSet(false, true);
		immediatePing.Set(true);
	}

	#endregion

	#region Поиск сообщения, соответствующего тайм-ауту

	protected internal override void RestartPing
	(
	)
	{
		ChannelConnection Ref = connection.Get();
		// Flushes the connection's pending work when a connection is attached; otherwise does
		// nothing.
		if(Ref != null) Ref.FlushPending();
	}

	protected internal override void SetBaseTerminateState
	(
		byte[] messageOrNull,
		bool hasTimedOut
	)
	{
	}

	protected internal override void WriteToChannel
	(
		byte[] messageOrNull,
		int badOffset,
		int badLength
	)
	{
		ChannelConnection Ref = connection.Get();
		if(Ref == null) {
			throw new InvalidOperationException(ErrorMessages.ResourceText11());
		}
		// A disposed connection surfaces as an IOException that keeps the original exception as
		// its inner exception.
		try {
			Ref.WriteFrame(messageOrNull, badOffset, badLength);
		} catch(ObjectDisposedException error) { throw new IOException(ErrorMessages.ResourceText17(), error); }
	}

	#endregion

	#region Вложенные типы

	private sealed partial class SendRequest
	{
		public byte[] payload;
		public CompletionCallback callback;
		public PingingChannel2 owner;
	}

	#endregion
}
