/*
 * The per-listener calls of ListenerDispatcher. An event listener that accepts the message sets the
 * completion flag and wakes DispatchMessage; the last listener to finish wakes it too, so a message
 * nobody accepts returns false at once instead of after the full wait.
 */
using System;
using System.Threading;
using Ace;

abstract partial class ListenerDispatcher
{
    private sealed partial class ExceptionDispatchState
    {
        internal void NotifyListener(IExceptionListener listener)
        {
            listener.ExceptionRaised(sender, exception);
        }
    }

    private sealed partial class ConnectionStateContext
    {
        internal void NotifyListener(IConnectionStateListener listener)
        {
            listener.ConnectionState(sender, isConnected);
        }
    }

    private sealed partial class EventDispatchState
    {
        internal void NotifyListener(IEventListener listener)
        {
            bool accepted = false;
            try
            {
                accepted = listener.Received(context.sender, context.message);
            }
            finally
            {
                bool last = 0 == pendingCounter.DecrementAndGet();
                if (accepted || last)
                    lock (completion)
                    {
                        if (accepted)
                            completion.Set(true);
                        Monitor.Pulse(completion);
                    }
            }
        }
    }

    private sealed partial class DelegateCache
    {
        /// <summary>
        /// An exception thrown by an exception listener has nowhere left to go and is dropped.
        /// </summary>
        internal void OnError(Exception exception)
        {
        }
    }

    /// <summary>
    /// The shared default: it has no sender, so every notification is dropped, and it keeps no
    /// listeners.
    /// </summary>
    private sealed partial class EmptyDispatcher
    {
        protected override ISender GetSender()
        {
            return null;
        }

        public override void AddListener(IListener listener)
        {
        }

        public override void RemoveListener(IListener listener)
        {
        }

        protected override IListener[] CopyListeners()
        {
            return new IListener[0];
        }

        protected override bool TryChangeConnection(bool connected)
        {
            return false;
        }
    }
}
