/*
 * Checks ListenerDispatcher through ForSender and GetDefault. The stub Sender is passed only as
 * the identity handed to listeners. The one Listener class implements all three listener
 * interfaces: accepted messages set Seen, while state changes and errors go into blocking
 * collections read with timeouts, since delivery happens on the thread pool. A message counts as
 * accepted if any listener returns true. Connection state is announced only on a change, and the
 * default dispatcher is a single shared instance that delivers nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Ace;
using Xunit;

namespace MasterPanel.Tests.Ace.Runtime
{
    /// <summary>
    /// ListenerDispatcher.ForSender: messages, connection changes and errors reach the listeners of
    /// the matching interface, on the thread pool, with the sender.
    /// </summary>
    public sealed class ListenerDispatcherTests
    {
        sealed class Sender : ISender
        {
            /// <summary>
            /// Both members throw, because the dispatcher only passes the sender to listeners and
            /// never sends through it.
            /// </summary>
            public IAsyncResult BeginSend(IMessage message, int timeout, int retries, AsyncCallback callback, object state) { throw new NotSupportedException(); }
            public IMessage EndSend(IAsyncResult asyncResult) { throw new NotSupportedException(); }
        }

        sealed class Listener : IEventListener, IConnectionStateListener, IExceptionListener
        {
            /// <summary>
            /// By default a listener refuses every message, and a test swaps in another function to
            /// accept or throw.
            /// </summary>
            public Func<bool> OnReceived = () => false;
            public readonly BlockingCollection<bool> States = new BlockingCollection<bool>();
            public readonly BlockingCollection<Exception> Errors = new BlockingCollection<Exception>();
            public ISender Seen;

            public bool Received(ISender device, IMessage message) { Seen = device; return OnReceived(); }
            public void ConnectionState(ISender device, bool online) { States.Add(online); }
            public void ExceptionRaised(ISender device, Exception exception) { Errors.Add(exception); }
        }

        readonly Sender sender = new Sender();

        [Fact]
        public void MessageIsAcceptedWhenOneListenerAcceptsIt()
        {
            var dispatcher = ListenerDispatcher.ForSender(sender);
            var refusing = new Listener();
            var accepting = new Listener { OnReceived = () => true };
            dispatcher.AddListener(refusing);
            dispatcher.AddListener(accepting);

            // One accepting listener among two is enough for true, whatever order they answer in.
            Assert.True(dispatcher.DispatchMessage(null));
            Assert.Same(sender, accepting.Seen);
        }

        [Fact]
        public void MessageNobodyAcceptsReturnsFalseWithoutWaitingTheFullSecond()
        {
            var dispatcher = ListenerDispatcher.ForSender(sender);
            dispatcher.AddListener(new Listener());
            dispatcher.AddListener(new Listener());

            var started = DateTime.UtcNow;
            Assert.False(dispatcher.DispatchMessage(null));
            // Both listeners refuse, and the call must return false well within the 900 ms check.
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromMilliseconds(900));
        }

        [Fact]
        public void ListenerFailureGoesToTheExceptionListeners()
        {
            var dispatcher = ListenerDispatcher.ForSender(sender);
            var failure = new InvalidOperationException();
            var listener = new Listener { OnReceived = () => { throw failure; } };
            dispatcher.AddListener(listener);

            // A listener that throws counts as not accepting, and its exception is then delivered
            // to the exception listeners.
            Assert.False(dispatcher.DispatchMessage(null));
            Exception reported;
            Assert.True(listener.Errors.TryTake(out reported, 2000));
            Assert.Same(failure, reported);
        }

        [Fact]
        public void ConnectionStateIsAnnouncedOnlyWhenItChanges()
        {
            var dispatcher = ListenerDispatcher.ForSender(sender);
            var listener = new Listener();
            dispatcher.AddListener(listener);

            // The first false is not announced, so the dispatcher starts out offline. The repeated
            // true is also dropped, leaving exactly two announcements, true then false.
            dispatcher.NotifyConnectionState(false);
            dispatcher.NotifyConnectionState(true);
            dispatcher.NotifyConnectionState(true);
            dispatcher.NotifyConnectionState(false);

            bool state;
            Assert.True(listener.States.TryTake(out state, 2000));
            Assert.True(state);
            Assert.True(listener.States.TryTake(out state, 2000));
            Assert.False(state);
            // The 300 ms wait confirms no third announcement follows.
            Assert.False(listener.States.TryTake(out state, 300));
        }

        [Fact]
        public void DefaultDispatcherDropsEverything()
        {
            var dispatcher = ListenerDispatcher.GetDefault();
            var listener = new Listener { OnReceived = () => true };
            dispatcher.AddListener(listener);

            // The listener would accept, yet the default dispatcher returns false and never calls
            // it.
            Assert.False(dispatcher.DispatchMessage(null));
            dispatcher.NotifyError(new Exception());
            Assert.Null(listener.Seen);
            // GetDefault hands back the same instance each time.
            Assert.Same(dispatcher, ListenerDispatcher.GetDefault());
        }
    }
}
