/*
 * The per-exchange parts of ChannelSession. The opening call gets the session's write turn through
 * DisposeContext and keeps it until the closing call. A 0xC0 request waits for its reply through a
 * ResponderSession: a KeepAliveTimer that writes the framed request once per try and that the
 * session completes with the next response frame.
 */
using System;
using System.Threading;

sealed partial class ChannelSession
{
    private sealed partial class DisposeContext
    {
        internal void OnClosed(IDisposable turn)
        {
            owner._mDisposable = turn;
            callback(null);
        }
    }

    private sealed partial class ReceiveContext
    {
        /// <summary>
        /// A 0xE0 frame gets no reply, so the exchange ends with none.
        /// </summary>
        internal void Deliver(object state)
        {
            resultCallback(null, null);
        }
    }

    private sealed partial class ResponderSession
    {
        /// <summary>
        /// Writes the request and waits timeout ms for the reply, retrying as often as given.
        /// </summary>
        internal void _Lock(int timeout, int retries)
        {
            _mTimer = new KeepAliveTimer(timeout, retries, new Scheduler(_Send), new ResultHandler(_OnResult), null);
            _mSession.SetPendingRequest(_mTimer);
            _mTimer.Start();
        }

        public void Dispose()
        {
            _Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void _Send(object state, Action<object> arm, object timer)
        {
            var frame = _mSession.PrepareOutgoing(_mBytes);
            _mSession.WriteToChannel(frame, 0, frame.Length);
            arm(timer);
        }

        private void _OnResult(object state, byte[] reply, Exception exception)
        {
            _mSession.ClearPendingRequest(_mTimer);
            _mResult(reply, exception);
        }

        private void _Dispose(bool disposing)
        {
            if (!disposing)
                return;
            var timer = Interlocked.Exchange(ref _mTimer, null);
            if (null != timer)
            {
                timer.Dispose();
                _mSession.ClearPendingRequest(timer);
            }
        }
    }
}
