/*
 * Runs a timeout made of quanta. Each quantum is a one-shot Timer that the caller-supplied
 * scheduler arms through HandleFire. When it expires, HandleExpire either starts the next quantum
 * or reports the timeout. Complete, Fail, timeout and scheduler errors each call back only if they
 * are first to fill the result slot. Whoever swaps a Timer out of the timer slot disposes it.
 * Start must be called to begin.
 */
using System;
using System.Threading;
using Timer = System.Threading.Timer;






/// <summary>
/// Таймер ожидания с поддержкой квантов времени.
/// </summary>
/// <remarks>
/// Данный класс не реализует никакой (кроме <see cref="IDisposable"/>)
/// дисциплины параллельного доступа.
/// </remarks>

internal sealed class KeepAliveTimer: IDisposable
{
    #region Члены данных

    /// <summary>
    /// Потребительский метод, вызываемый обратным вызовом таймера.
    /// </summary>

    private readonly Scheduler scheduler;

	/// <summary>
	/// Кванты времени в миллисекундах (где был установлен таймер).
	/// </summary>

	private readonly int quantumMilliseconds;

	/// <summary>
	/// Потребительский обратный вызов, обрабатывающий сработку таймера.
	/// </summary>

	private readonly ResultHandler completeCallback;

	/// <summary>
	/// Holds the outcome. Fail, timeout and scheduler errors store the shared empty array here as a
	/// marker.
	/// </summary>
	private readonly AtomicSlot<byte[]> result = new AtomicSlot<byte[]>();
	/// <summary>
	/// The Timer of the current quantum; whoever swaps it out is the one that disposes it.
	/// </summary>
	private readonly AtomicSlot<Timer> timer = new AtomicSlot<Timer>();

	/// <summary>
	/// Потребительский объект, передаваемый параметром обоим делегатам.
	/// </summary>

	private readonly object userObject;

	/// <summary>
	/// Множитель ожидания.
	/// </summary>
	/// <remarks>
	/// Может вычитываться/изменяться только таймером или статическими
	/// обратными вызовами таймера в Threadpool.
	/// </remarks>

	private int quantumsLeft;

	private static readonly byte[] EmptyResult = new byte[0];

    #endregion

    #region Конструирование

    /// <summary>
    /// Конструирование.
    /// </summary>
    /// <param name="quantumMilliseconds">
    /// Кванты времени в миллисекундах, которые будут отсчитываться на
    /// поддержание таймера <paramref name="userTimerProcedure"/>.
    /// </param>
    /// <param name="quantumCount">
    /// Предельный номер кванта, который может вызвать сработку таймера процесса.
    /// <para/>
    /// В простейшем случае может быть равен нулю.
    /// </param>
    /// <param name="userTimerProcedure">
    /// Потребительский метод, вызываемый как обратный вызов таймера.
    /// </param>
    /// <param name="userCompleteCallback">
    /// Потребительский обратный вызов, обрабатывающий сработку таймера.
    /// </param>
    /// <param name="userObject">
    /// Потребительский объект, передаваемый параметром обоим делегатам.
    /// </param>

    public KeepAliveTimer
	(
		int quantumMilliseconds,
		int quantumCount,
		Scheduler userTimerProcedure,
		ResultHandler userCompleteCallback,
		object userObject
	)
	{
		scheduler = userTimerProcedure;
		this.quantumMilliseconds = quantumMilliseconds;
		quantumsLeft = quantumCount;
		completeCallback = userCompleteCallback;
		this.userObject = userObject;
	}

	#endregion

	#region IDisposable Members

	/// <summary>
	/// IDisposable.Dispose
	/// </summary>

	public void Dispose
	(
	)
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

    #endregion

	#region Потребительские операции

	/// <summary>
	/// Запуск ожидания.
	/// </summary>

	public void Start
	(
	)
	{
		Schedule();
	}

	/// <summary>
	/// Завершение ожидания с результатом.
	/// </summary>
	/// <param name="messageOrNull">
	/// Итоговый параметр <see cref="completeCallback"/>.
	/// </param>

	public void Complete
	(
		byte[] messageOrNull
	)
	{
		bool first = result.CompareAndSet(null, messageOrNull ?? EmptyResult);
		Timer TimerRef = timer.Exchange(null);
		if(TimerRef != null) TimerRef.Dispose();
		if(first) completeCallback(userObject, messageOrNull, null);
	}

	/// <summary>
	/// Метод отменяет ожидание с ошибкой.
	/// </summary>
	/// <param name="errorOrNull">
	/// Итоговый параметр <see cref="completeCallback"/>.
	/// </param>

	public void Fail
	(
		Exception errorOrNull
	)
	{
		// Fail stores the empty marker, so a later Complete or timeout finds the slot filled and
		// does not call back.
		bool first = result.CompareAndSet(null, EmptyResult);
		Timer TimerRef = timer.Exchange(null);
		if(TimerRef != null) TimerRef.Dispose();
		if(first) completeCallback(userObject, null, errorOrNull);
	}

	private void HandleExpire(object timerObject)
	{
		Timer tim = (Timer) timerObject;
		// Losing this swap means Complete, Fail, Dispose or a newer quantum already took over, so
		// the stale expiry is ignored.
		if(!timer.CompareAndSet(tim, null)) return;
		tim.Dispose();
		// Example: quantumCount 2 gives three quanta. The first two expiries only reschedule, and
		// the third reports a timeout with no message and no error.
		if(quantumsLeft > 0)
		{
			--quantumsLeft;
			Schedule();
			return;
		}
		if(result.CompareAndSet(null, EmptyResult)) {
			completeCallback(userObject, null, null);
		}
	}

	private void HandleFire(object timerObject)
	{
		Timer tim = (Timer) timerObject;
		// Arms the timer for one quantum with no repeat, but only while it is still current. A
		// disposal that races with Change is caught.
		if(object.ReferenceEquals(tim, timer.Get()))
		try {
			tim.Change(quantumMilliseconds, -1);
		} catch(ObjectDisposedException) {}
	}

	private void Schedule() {
		// The one-argument Timer constructor passes the Timer itself as state and does not start
		// it, so the scheduler decides when HandleFire arms it.
		Timer tim = new Timer(HandleExpire);
		timer.CompareAndSet(null, tim);
		if(result.Get() != null) {
			timer.CompareAndSet(tim, null);
			tim.Dispose();
			return;
		}
		try {
			scheduler(userObject, HandleFire, tim);
		} catch(Exception error) {
			timer.CompareAndSet(tim, null);
			tim.Dispose();
			if(result.CompareAndSet(null, EmptyResult)) {
				completeCallback(userObject, null, error);
			}
		}
	}

	#endregion

	#region Внутренние операции

	/// <summary>
	/// IDisposable.Dispose (переименованный)
	/// </summary>

	private void Dispose
	(
		bool disposing
	)
	{
		// Only the current timer is released; no callback is made here.
		if(!disposing) return;
		Timer TimerRef = timer.Exchange(null);
		if(TimerRef != null) TimerRef.Dispose();
	}

    #endregion
}
