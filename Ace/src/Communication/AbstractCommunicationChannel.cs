/*
 * Holds at most one listener through a weak reference, so the channel never keeps that listener
 * alive. Derived channels call DataReceived with incoming bytes and ForwardException with
 * failures, and both look up the current listener at call time. An exception thrown by the
 * listener's OnData is caught and sent through ForwardException, so it never reaches the derived
 * caller.
 */
using System;
using System.Threading;

namespace Ace.Communication
{
    public abstract partial class AbstractCommunicationChannel : ICommunicationChannel, IDisposable
    {
        private bool m_disposed;

        public abstract void Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// A null Target means either no listener was registered or the registered one has been
        /// collected.
        /// </summary>
        private readonly WeakReference m_listener = new WeakReference(null);

        protected AbstractCommunicationChannel()
        {
        }

        ~AbstractCommunicationChannel()
        {
            Dispose(false);
        }

        public bool AddListener(ICommunicationChannelListener listener)
        {
            if (m_disposed)
                throw new ObjectDisposedException(global::StringTable.Get(-2024297220));
            if (listener == null)
                throw new ArgumentNullException(global::StringTable.Get(-2024297313));
            lock (m_listener)
            {
                // Only the first listener wins: a second AddListener returns false while the first
                // is alive, and succeeds once the first is removed or collected.
                bool added = m_listener.Target == null;
                if (added)
                    m_listener.Target = listener;
                return added;
            }
        }

        public bool RemoveListener(ICommunicationChannelListener listener)
        {
            if (m_disposed)
                throw new ObjectDisposedException(global::StringTable.Get(-2024297220));
            lock (m_listener)
            {
                // Compared by reference, so passing a different or already collected listener
                // returns false and leaves the slot unchanged.
                bool removed = listener == m_listener.Target;
                if (removed)
                    m_listener.Target = null;
                return removed;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void ForwardException(Exception exception)
        {
            ExceptionForward forward = new ExceptionForward();
            forward.Channel = this;
            forward.Exception = exception;
            // Read without the lock; when no listener is set, the exception is dropped.
            forward.Listener = m_listener.Target as ICommunicationChannelListener;
            // The listener is captured here, so one removed after this point still gets the queued
            // exception.
            if (forward.Listener != null)
                ThreadPool.QueueUserWorkItem(new WaitCallback(forward.Forward), this);
        }

        protected void DataReceived(byte[] buffer, int offset, int count)
        {
            ICommunicationChannelListener listener = m_listener.Target as ICommunicationChannelListener;
            if (listener != null)
            {
                try
                {
                    listener.OnData(this, new CommunicationChannelDataReceivedEventArgs(buffer, offset, count));
                }
                catch (Exception ex)
                {
                    ForwardException(ex);
                }
            }
        }

        protected virtual void Dispose(bool explicitDispose)
        {
            if (!m_disposed)
            {
                // Only explicit disposal clears the listener; the finalizer path leaves the weak
                // reference as it is.
                if (explicitDispose)
                    m_listener.Target = null;
                m_disposed = true;
            }
        }

        private sealed partial class ExceptionForward
        {
            public ICommunicationChannelListener Listener;
            public Exception Exception;
            public AbstractCommunicationChannel Channel;
        }
    }
}
