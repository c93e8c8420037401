/*
 * The wait of one request on the panel link: a KeepAliveTimer whose every try writes the frame
 * through the handler and that the handler completes with the next frame from the panel. A timeout
 * ends the request with no reply.
 */
using System;
using System.Threading;

internal sealed partial class ChannelWriter
{
    private sealed partial class PendingWrite
    {
        internal void Start(int timeout, int retries)
        {
            _request = new KeepAliveTimer(timeout, retries, new Scheduler(Send), new ResultHandler(OnResult), null);
            _handler.SetPendingRequest(_request);
            _request.Start();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Send(object state, Action<object> arm, object timer)
        {
            byte[] data = _handler.EncryptFrame(_frame);
            _handler.WriteToChannel(data, 0, data.Length);
            arm(timer);
        }

        private void OnResult(object state, byte[] reply, Exception error)
        {
            _handler.ClearPendingRequest(_request);
            _callback(reply, error);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            KeepAliveTimer request = Interlocked.Exchange(ref _request, null);
            if (request == null)
                return;
            _handler.ClearPendingRequest(request);
            request.Dispose();
        }
    }
}
