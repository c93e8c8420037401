/*
 * Fans out messages, errors and connection changes to registered listeners, and tracks the
 * completion of asynchronous requests. A dispatcher made by ForSender holds its sender weakly, and
 * every notification first fetches that sender and does nothing once it is gone. Listeners are
 * snapshotted, filtered by interface and each invoked on the thread pool through BeginInvoke, and
 * listener exceptions go to an error handler. AsyncResultBase is the completion object that
 * callers wait on. CallContext binds a sender, its session id, a channel kind and a timeout so it
 * can open channels and start sends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ace;

abstract partial class ListenerDispatcher
{
    /// <summary>
    /// Shared default returned by GetDefault; it is created on first use and is not replaced after
    /// that.
    /// </summary>
    static ListenerDispatcher _instance;

    protected abstract ISender GetSender();

    public abstract void AddListener(IListener listener);

    public abstract void RemoveListener(IListener listener);

    protected abstract IListener[] CopyListeners();

    protected abstract bool TryChangeConnection(bool connected);

    public static ListenerDispatcher GetDefault()
    {
        ListenerDispatcher instance = _instance;

        // Two threads may both see null and each build an instance; CompareExchange lets only the
        // first publish it and the other returns the published one, so every caller gets the same
        // object.
        if (null == instance)
        {
            instance = new EmptyDispatcher();
            if (instance !=
                Interlocked.CompareExchange(ref _instance, instance, null))
                instance = _instance;
        }

        return instance;
    }

    public static ListenerDispatcher ForSender(ISender owner)
    {
        // The owner is held through a WeakReference, so the dispatcher does not keep it alive;
        // once it is collected, GetSender returns null and all notifications are dropped.
        return new WeakSenderDispatcher(owner);
    }

    public void NotifyError(Exception e)
    {
        var state = new ExceptionDispatchState();
        state.exception = e;
        state.sender = GetSender();
        // Nothing is sent without a live sender. Exceptions thrown by exception listeners go to
        // the cached OnError handler rather than back into NotifyError.
        if (null != state.sender)
            Fire<IExceptionListener>
            (
                state.NotifyListener,
                GetListeners<IExceptionListener>(),
                DelegateCache.cachedHandler ?? (DelegateCache.cachedHandler = DelegateCache.Instance.OnError)
            );
    }

    public void NotifyConnectionState(bool state)
    {
        var context = new ConnectionStateContext();
        context.isConnected = state;
        // Only a real transition is announced: TryChangeConnection fails when the stored state
        // already equals the requested one, so calling with true twice fires once. Listener
        // exceptions are reported through NotifyError.
        if (!TryChangeConnection(context.isConnected))
            return;
        context.sender = GetSender();
        if (null != context.sender)
            Fire<IConnectionStateListener>
            (
                context.NotifyListener,
                GetListeners<IConnectionStateListener>(),
                NotifyError
            );
    }

    public bool DispatchMessage(IMessage message)
    {
        var context = new MessageContext();
        context.message = message;
        context.sender = GetSender();
        if (null != context.sender)
        {
            var state = new EventDispatchState();
            state.context = context;
            state.completion = new AtomicFlag(false);
            var listeners = GetListeners<IEventListener>();
            state.pendingCounter = new AtomicInt(listeners.Length);
            Action<IEventListener> action = state.NotifyListener;
            if (0 < listeners.Length)
            {
                // The lock is taken before firing because Monitor.Wait needs it and releases it
                // only while waiting; any pulse on completion also needs this lock, so it cannot
                // arrive before the wait begins.
                lock (state.completion)
                {
                    Fire<IEventListener>(action, listeners, NotifyError);
                    // True only when woken within 1000 ms with the completion flag set; a timeout
                    // returns false, as do a dead sender and an empty listener list.
                    return Monitor.Wait(state.completion, 1000) && state.completion.IsSet();
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Starts one asynchronous delegate call per listener and returns without waiting; all calls
    /// share one state object whose callback ends each call.
    /// </summary>
    private static void Fire<T>(Action<T> action, T[] ts, Action<Exception> error) where T : IListener
    {
        AsyncInvokeState<T> state = new AsyncInvokeState<T>();
        state.invoker = action;
        state.errorHandler = error;
        var callback = new AsyncCallback(state.OnInvokeCompleted);
        // BeginInvoke on a delegate is the .NET Framework asynchronous call pattern and runs the
        // action on a thread pool thread; an empty array starts nothing.
        foreach (var t in ts) state.invoker.BeginInvoke(t, callback, null);
    }

    private T[] GetListeners<T>() where T : IListener
    {
        var returns = new List<T>();
        // CopyListeners returns a snapshot, so listeners added or removed during a dispatch affect
        // only later dispatches. A listener that implements several interfaces appears in each
        // matching list.
        foreach (var l in CopyListeners())
            if (l is T) returns.Add((T)l);
        return returns.ToArray();
    }

    [Serializable]
    private sealed partial class DelegateCache
    {
        public static Action<Exception> cachedHandler;
        public static readonly DelegateCache Instance = new DelegateCache();
    }

    private sealed class WeakSenderDispatcher : ListenerDispatcher
    {
        private readonly ICollection<IListener> _mListeners = new List<IListener>();
        private readonly WeakReference _mOwner = new WeakReference(null);
        /// <summary>
        /// Last announced connection state. It starts false, so a first report of false is dropped.
        /// </summary>
        private readonly AtomicFlag _mLock = new AtomicFlag();

        internal WeakSenderDispatcher(ISender owner)
        {
            _mOwner.Target = owner;
        }

        protected override ISender GetSender()
        {
            return _mOwner.Target as ISender;
        }

        public override void AddListener(IListener listener)
        {
            // All list access locks the list itself. Adding the same listener twice throws
            // ArgumentException rather than registering it twice.
            lock (_mListeners)
                if (_mListeners.Contains(listener))
                    throw new ArgumentException(ResourceStrings.GetWarningMessage(), StringTable.Get(-696837475));
                else
                    _mListeners.Add(listener);
        }

        public override void RemoveListener(IListener listener)
        {
            // Removing a listener that is not registered throws ArgumentException.
            lock (_mListeners)
                if (!_mListeners.Remove(listener))
                    throw new ArgumentException(ResourceStrings.GetInfoMessage(), StringTable.Get(-696837536));
        }

        protected override IListener[] CopyListeners()
        {
            lock (_mListeners)
            {
                var returns = new IListener[_mListeners.Count];
                _mListeners.CopyTo(returns, 0);
                return returns;
            }
        }

        protected override bool TryChangeConnection(bool target)
        {
            // Compare-and-set from the opposite value: it succeeds, and records target, only when
            // the state actually flips.
            return _mLock.CompareAndSet(!target, target);
        }
    }

    private sealed partial class ConnectionStateContext
    {
        public ISender sender;
        public bool isConnected;
    }

    private sealed class MessageContext
    {
        public ISender sender;
        public IMessage message;
    }

    private sealed class AsyncInvokeState<T0> where T0 : IListener
    {
        public Action<T0> invoker;
        public Action<Exception> errorHandler;

        internal void OnInvokeCompleted(IAsyncResult result)
        {
            try
            {
                // EndInvoke finishes the BeginInvoke call and rethrows whatever the listener
                // threw, which is then handed to the error handler.
                invoker.EndInvoke(result);
            }
            catch (Exception e)
            {
                errorHandler(e);
            }
        }
    }

    private sealed partial class EventDispatchState
    {
        public AtomicFlag completion;
        public AtomicInt pendingCounter;
        public MessageContext context;
    }

    private sealed partial class ExceptionDispatchState
    {
        public ISender sender;
        public Exception exception;
    }

    private sealed partial class EmptyDispatcher : ListenerDispatcher
    {
    }
}

abstract class AsyncResultBase : IAsyncResult
{
    readonly AsyncCallback _mCallback;
    readonly object _mState;
    Exception _mException;

    /// <summary>
    /// _mLock marks completion; _mExceped records that WaitForResult has been called.
    /// </summary>
    readonly AtomicFlag
    _mLock = new AtomicFlag(),
    _mExceped = new AtomicFlag();
    readonly AtomicSlot<ManualResetEvent>
    _mWait = new AtomicSlot<ManualResetEvent>();

    protected AsyncResultBase(AsyncCallback callback, object state)
    {
        _mCallback = callback;
        _mState = state;
    }

    public object AsyncState
    { get { return _mState; } }

    public WaitHandle AsyncWaitHandle
    {
        get
        {
            // Two threads may race to create the event, and the one that loses closes its own. If
            // the operation completed after IsCompleted was read but before the event was
            // published, Complete found no event to set, so it is set here to keep waiters from
            // blocking forever.
            if (null == _mWait.Get())
            {
                bool completed = IsCompleted;
                var wait = new ManualResetEvent(completed);
                if (!_mWait.CompareAndSet(null, wait))
                    wait.Close();
                else if (!completed && IsCompleted)
                    _mWait.Get().Set();
            }

            return _mWait.Get();
        }
    }

    public bool CompletedSynchronously
    { get { return false; } }

    public bool IsCompleted
    { get { return _mLock.IsSet(); } }

    public void Complete(Exception exception)
    {
        if (null != exception)
        {
            var method = Delegate.CreateDelegate(typeof(ThreadStart), exception, StringTable.Get(-696837846), false, false);
            if (null != method)
                method.DynamicInvoke();
        }

        // Order matters: the exception is stored, then completion is marked and the event set,
        // then OnCompleted runs, and the user callback comes last, when IsCompleted is already
        // true.
        _mException = exception;
        _mLock.Exchange(true);
        var wait = _mWait.Get();
        if (null != wait)
            wait.Set();

        // OnCompleted gets true for success or for an exception the subclass counts as handled.
        OnCompleted(null == exception || IsHandledException(exception));

        if (null != _mCallback)
            _mCallback(this);
    }

    public Exception WaitForResult()
    {
        // Can be called only once per result; a second call throws InvalidOperationException. The
        // handle is closed after the wait, and the exception is returned rather than thrown.
        if (!_mExceped.CompareAndSet(false, true))
            throw new InvalidOperationException(ResourceStrings.GetStatusMessage());

        if (!IsCompleted)
        {
            var wait = AsyncWaitHandle;
            wait.WaitOne();
            wait.Close();
        }

        return _mException;
    }

    protected abstract bool IsHandledException(Exception exception);

    protected virtual void OnCompleted(bool completed) { }
}

sealed class CallContext
{
    private readonly int _mSessionId;
    private readonly ChannelKind _mKind;
    private ISender _mSender;
    private int _mTimeout;

    internal CallContext(ISender sender, ChannelKind kind, int timeout)
    {
        // The sender must be non-null and implement IChannelFactory; its session id is read once
        // here and used for every later send.
        if (null == sender)
            throw new ArgumentNullException(StringTable.Get(-696837095), ErrorMessages.ResourceText09());

        var factory = sender as IChannelFactory;

        if (null == factory)
            throw new ArgumentException(ErrorMessages.ResourceText22(), StringTable.Get(-696836628));

        _mSessionId = factory.GetSessionId();

        this.SetSender(sender);
        _mKind = kind;
        this.SetTimeout(timeout);
    }

    internal ISender GetSender()
    {
        return _mSender;
    }

    private void SetSender(ISender sender)
    {
        _mSender = sender;
    }

    internal int GetTimeout()
    {
        return _mTimeout;
    }

    private void SetTimeout(int timeout)
    {
        _mTimeout = timeout;
    }

    internal int GetSessionId()
    {
        return _mSessionId;
    }

    internal static IMessage EndReceive(IAsyncResult target)
    {
        // The result must be an AsyncRequest<IChannel>, or the cast throws InvalidCastException. A
        // stored exception is rethrown, and a missing reply becomes a TimeoutException.
        AsyncRequest<IChannel> request = (AsyncRequest<IChannel>)target;
        var exception = request.WaitForResult();
        if (null != exception)
            throw exception;
        var reply = request.GetResult();
        if (null == reply)
            throw new TimeoutException(ErrorMessages.ResourceText10());
        return MessageCodec.Deserialize(request.GetMessageFactory(), reply);
    }

    /// <summary>
    /// The underlying channel is fetched with this context's own kind and timeout; the arguments
    /// configure only the wrapping channel.
    /// </summary>
    internal IChannel NewSyncCall(ChannelKind kind, int timeout)
    {
        return new EncodingChannel(this.GetChannel(), kind, timeout);
    }

    internal IChannel NewAsyncCall(ChannelKind kind, int timeout)
    {
        return new ForwardingChannel(this.GetAsyncChannel(), kind, timeout);
    }

    internal IAsyncResult BeginSend(IMessage message, int offset, int count, AsyncCallback callback, object state)
    {
        return MessageCodec.CreateSender<IChannel>(this.GetSessionId(), this.GetChannel(), message, offset, count, callback, state);
    }

    internal IAsyncResult BeginSendAsync(IMessage message, AsyncCallback callback, object state)
    {
        return MessageCodec.CreateSender<IChannel>(this.GetSessionId(), this.GetAsyncChannel(), message, 0, 0, callback, state);
    }

    private IChannel GetChannel()
    {
        return (this.GetSender() as IChannelFactory).GetChannel(_mKind, this.GetTimeout());
    }

    private IChannel GetAsyncChannel()
    {
        return (this.GetSender() as IChannelFactory).GetAsyncChannel(_mKind, this.GetTimeout());
    }
}
