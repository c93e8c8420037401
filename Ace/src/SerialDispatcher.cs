/*
 * Lets callers take turns on a shared resource. The busy flag marks the resource taken, and a
 * token given to the holder releases it. A release hands the resource straight to the next queued
 * callback with a fresh token. Callers either try to take it at once or queue a callback that runs
 * when their turn comes, and each callback must dispose its token to let the next one run.
 */
using System;
using System.Collections.Generic;
using System.Threading;







/// <summary>
/// Класс поочередного захвата состояния.
/// </summary>

internal sealed class SerialDispatcher
{
	private readonly AtomicFlag busy = new AtomicFlag(false);

	private readonly Queue<Action<IDisposable>> queue
		= new Queue<Action<IDisposable>>();

	/// <summary>
	/// Конструирование.
	/// </summary>

	public SerialDispatcher
	(
	)
	{
	}

	/// <summary>
	/// Захват состояния для операции.
	/// </summary>
	/// <returns>
	/// Объект, освобождающий захваченное состояние, либо null, если состояние
	/// было захвачено ранее.
	/// </returns>

	public IDisposable TryAcquire
	(
	)
	{
		// Immediate attempt; it ignores the queue, so it succeeds only when nobody holds the
		// resource.
		if(!busy.CompareAndSet(false, true)) return null;
		return new DispatchToken(this);
	}

	/// <summary>
	/// Ожидание захвата состояния с вызовом потребительского метода при его
	/// захвате.
	/// </summary>
	/// <param name="callback">
	/// Потребительский метод, вызываемый когда состояние будет захвачено для
	/// данного процесса. Параметром передается объект, освобождающий
	/// состояние (как у <see cref="TryAcquire"/>).
	/// </param>

	public void Enqueue
	(
		Action<IDisposable> callback
	)
	{
		IDisposable Ref = null;
		lock(queue) {
			queue.Enqueue(callback);
			// Acquiring under the queue lock keeps this from interleaving with Free's empty check.
			// If the resource was free, disposing the fresh token on the thread pool runs Free,
			// which starts the oldest queued callback.
			Ref = TryAcquire();
		}
		if(Ref != null) ThreadPool.QueueUserWorkItem(delegate(object state) {
			((IDisposable) state).Dispose();
		}, Ref);
	}

	/// <summary>
	/// Освобождение захваченного состояния.
	/// </summary>

	private void Free
	(
	)
	{
		Action<IDisposable> Action = null;
		lock(queue) {
			// The flag stays set while work is handed on and is cleared only when the queue is
			// empty, under the lock, so no queued callback is left waiting.
			if(queue.Count > 0) Action = queue.Dequeue(); else busy.CompareAndSet(true, false);
		}
		if(Action != null) Action(new DispatchToken(this));
	}


	/// <summary>
	/// Класс освобождения состояния.
	/// </summary>

	private sealed class DispatchToken: IDisposable
	{
		private SerialDispatcher owner;

		/// <summary>
		/// Конструирование.
		/// </summary>

		internal DispatchToken
		(
			SerialDispatcher parent
		)
		{
			owner = parent;
		}

		#region IDisposable Members

		/// <summary>
		/// IDisposable.Dispose
		/// </summary>

		public void Dispose
		(
		)
		{
			// Exchange makes a second Dispose do nothing, so each token releases the resource at
			// most once.
			SerialDispatcher Parent = Interlocked.Exchange(ref owner, null);
			if(Parent != null) {
				GC.SuppressFinalize(this);
				Parent.Free();
			}
		}

		#endregion
	}
}
