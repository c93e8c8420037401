/*
 * Delivers errors, connection-state changes and messages to subscribed listeners, with each
 * listener called through its own asynchronous delegate invocation. Each notify or dispatch method
 * first fetches the sender and does nothing when it is null. It then picks the listeners that
 * implement the matching interface and hands them to InvokeAll. Exceptions thrown by listeners
 * come back through the completion callback and are reported through NotifyError, except those
 * thrown by error listeners. WeakSenderDispatcher keeps its own listener list and holds the sender
 * only weakly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ace;

internal abstract partial class EventDispatcher
{
	private static EventDispatcher _default;

	protected EventDispatcher()
	{
	}

	protected abstract ISender GetSender();

	public abstract void Subscribe(IListener listener);

	public abstract void Unsubscribe(IListener listener);

	protected abstract IListener[] GetListeners();

	protected abstract bool ShouldNotify(bool state);

	public static EventDispatcher GetDefault()
	{
		// Creates the shared instance lazily. If two threads race, each rereads _default after
		// CompareExchange, so both return the one instance that was stored.
		EventDispatcher dispatcher = _default;

		if (dispatcher == null)
		{
			dispatcher = new DefaultDispatcher();

			if (Interlocked.CompareExchange(ref _default, dispatcher, null) != dispatcher)
			{
				dispatcher = _default;
			}
		}

		return dispatcher;
	}

	public static EventDispatcher ForSender(ISender sender)
	{
		return new WeakSenderDispatcher(sender);
	}

	public void NotifyError(Exception exception)
	{
		ExceptionArgs args = new ExceptionArgs();
		args.exception = exception;
		args.sender = GetSender();

		if (args.sender != null)
		{
			// Errors raised by error listeners go to a lazily cached handler rather than to
			// NotifyError, which would hand them back to the same error listeners.
			InvokeAll<IExceptionListener>(args.Notify, GetListeners<IExceptionListener>(),
				HandlerCache.cachedErrorHandler ?? (HandlerCache.cachedErrorHandler = HandlerCache.defaultHandler.HandleError));
		}
	}

	public void NotifyConnectionState(bool state)
	{
		ConnectionStateArgs args = new ConnectionStateArgs();
		args.state = state;

		// When ShouldNotify refuses the state, no sender is fetched and no listener is notified.
		if (!ShouldNotify(args.state))
		{
			return;
		}

		args.sender = GetSender();

		if (args.sender != null)
		{
			InvokeAll<IConnectionStateListener>(args.Notify, GetListeners<IConnectionStateListener>(), NotifyError);
		}
	}

	public bool Dispatch(IMessage message)
	{
		MessageArgs args = new MessageArgs();
		args.message = message;
		args.sender = GetSender();

		if (args.sender != null)
		{
			DispatchState state = new DispatchState();
			state.args = args;
			state.lockObject = new AtomicFlag(false);

			IEventListener[] listeners = GetListeners<IEventListener>();
			state.results = new AtomicCounter(listeners.Length);

			Action<IEventListener> deliver = state.Deliver;

			if (listeners.Length != 0)
			{
				// The lock is held before any delivery starts. Monitor.Wait releases it for up to
				// 1000 ms and returns false on timeout, so the result is true only when the wait
				// is woken in time and the flag is set.
				lock (state.lockObject)
				{
					InvokeAll<IEventListener>(deliver, listeners, NotifyError);

					return Monitor.Wait(state.lockObject, 1000) && state.lockObject.IsSet();
				}
			}
		}

		// With no sender or no event listeners, nothing is delivered and the result is false.
		return false;
	}

	private static void InvokeAll<T>(Action<T> action, T[] listeners, Action<Exception> onError) where T : IListener
	{
		AsyncInvoker<T> invoker = new AsyncInvoker<T>();
		invoker.invoker = action;
		invoker.errorHandler = onError;

		AsyncCallback callback = invoker.OnCompleted;

		foreach (T listener in listeners)
		{
			// BeginInvoke runs each listener call on the thread pool and returns at once;
			// OnCompleted runs when that call finishes.
			invoker.invoker.BeginInvoke(listener, callback, null);
		}
	}

	private T[] GetListeners<T>() where T : IListener
	{
		List<T> result = new List<T>();

		foreach (IListener listener in GetListeners())
		{
			if (listener is T)
			{
				result.Add((T)listener);
			}
		}

		return result.ToArray();
	}

	[Serializable]
	private sealed partial class HandlerCache
	{
		public static Action<Exception> cachedErrorHandler;
		public static readonly HandlerCache defaultHandler = new HandlerCache();

		public HandlerCache()
		{
		}
	}

	private sealed class WeakSenderDispatcher : EventDispatcher
	{
		private readonly ICollection<IListener> _listeners = new List<IListener>();
		/// <summary>
		/// A weak reference lets the sender be collected while this dispatcher lives. GetSender
		/// then returns null, and every notification is skipped.
		/// </summary>
		private readonly WeakReference _sender = new WeakReference(null);
		private readonly AtomicFlag _connected = new AtomicFlag();

		internal WeakSenderDispatcher(ISender sender)
		{
			_sender.Target = sender;
		}

		protected override ISender GetSender()
		{
			return _sender.Target as ISender;
		}

		public override void Subscribe(IListener listener)
		{
			lock (_listeners)
			{
				// Subscribing the same listener twice throws ArgumentException, and Unsubscribe
				// likewise throws when the listener is absent.
				if (_listeners.Contains(listener))
				{
					throw new ArgumentException(ResourceStrings.GetText3(), StringTable.Get(868786007));
				}

				_listeners.Add(listener);
			}
		}

		public override void Unsubscribe(IListener listener)
		{
			lock (_listeners)
			{
				if (!_listeners.Remove(listener))
				{
					throw new ArgumentException(ResourceStrings.GetText4(), StringTable.Get(868785996));
				}
			}
		}

		protected override IListener[] GetListeners()
		{
			lock (_listeners)
			{
				// The copy is taken under the lock, so delivery works on a snapshot that later
				// Subscribe or Unsubscribe calls cannot change.
				IListener[] result = new IListener[_listeners.Count];
				_listeners.CopyTo(result, 0);

				return result;
			}
		}

		protected override bool ShouldNotify(bool state)
		{
			return _connected.CompareAndSet(!state, state);
		}
	}

	private sealed partial class ConnectionStateArgs
	{
		public ISender sender;
		public bool state;

		public ConnectionStateArgs()
		{
		}
	}

	private sealed class MessageArgs
	{
		public ISender sender;
		public IMessage message;

		public MessageArgs()
		{
		}
	}

	private sealed class AsyncInvoker<TListener> where TListener : IListener
	{
		public Action<TListener> invoker;
		public Action<Exception> errorHandler;

		public AsyncInvoker()
		{
		}

		internal void OnCompleted(IAsyncResult result)
		{
			try
			{
				// EndInvoke rethrows any exception the listener threw, and that exception is
				// passed to the error handler.
				invoker.EndInvoke(result);
			}
			catch (Exception ex)
			{
				errorHandler(ex);
			}
		}
	}

	private sealed partial class DispatchState
	{
		public AtomicFlag lockObject;
		public AtomicCounter results;
		public MessageArgs args;

		public DispatchState()
		{
		}
	}

	private sealed partial class ExceptionArgs
	{
		public ISender sender;
		public Exception exception;

		public ExceptionArgs()
		{
		}
	}

	private sealed partial class DefaultDispatcher : EventDispatcher
	{
		public DefaultDispatcher()
		{
		}
	}
}
