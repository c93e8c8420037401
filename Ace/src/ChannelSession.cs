/*
 * Implements the channel calls that AsyncRequest makes over one SecureChannelSession. The opening
 * call registers a close handler with the session. The sending call writes the request and
 * arranges for the reply. The closing call releases per-exchange resources and completes at once.
 * Only one ResponderSession exists at a time, and each sending or closing call disposes the
 * previous one.
 */
using System;
using System.Threading;
using Ace;

sealed partial class ChannelSession : IChannel, IDisposable
{
    private readonly SecureChannelSession _mSession;
    private IDisposable _mDisposable;
    private ResponderSession _mResponder;

    internal ChannelSession(SecureChannelSession session)
    {
        _mSession = session;
    }

    ~ChannelSession()
    { _Dispose(false); }

    /// <summary>
    /// Matches by reference identity only.
    /// </summary>
    internal bool __Equals(SecureChannelSession session)
    {
        return ReferenceEquals(_mSession, session);
    }

    void IChannel.Terminate(byte[] message, CompletionCallback result)
    {
        var context = new DisposeContext();
        context.owner = this;
        context.callback = result;
        // The completion callback is handed to the close handler together with this object; this
        // call does not invoke it.
        _mSession.AddCloseHandler(new Action<IDisposable>(context.OnClosed));
    }

    void IChannel.Terminate(byte[] message, int offset, int length, ResultCallback<byte[]> result)
    {
        var context = new ReceiveContext();
        context.resultCallback = result;
        MessageCodec.DisposeAndClear<ResponderSession>(ref _mResponder);

        var header = message[0];
        // The header byte picks the path: 0xC0 creates a responder over the framed request, 0xE0
        // writes the framed request straight to the session, and any other byte throws.
        switch (header)
        {
            case 0xC0:
                _mResponder = new ResponderSession(_mSession, message, context.resultCallback);
                _mResponder._Lock(offset, length);
                return;
            case 0xE0:
                var frame = FrameCodec.AppendCrc(message);
                var returns = _mSession.PrepareOutgoing(frame);
                _mSession.WriteToChannel(returns, 0, returns.Length);
                // The result callback is queued to the thread pool rather than run on the writing
                // thread.
                ThreadPool.QueueUserWorkItem(new WaitCallback(context.Deliver));
                return;
        }

        throw new Ace.InternalErrorException(197377);
    }

    void IChannel.Terminate(byte[] message, byte[] result, CompletionCallback completion)
    {
        MessageCodec.DisposeAndClear<ResponderSession>(ref _mResponder);
        // The ping timer restarts only after an exchange that produced a reply; the completion
        // callback then always runs synchronously with no error.
        if (null != result)
            _mSession.StartPingTimer();
        MessageCodec.DisposeAndClear<IDisposable>(ref _mDisposable);
        completion(null);
    }

    void IDisposable.Dispose()
    {
        _Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void _Dispose(bool disposing)
    {
        // The finalizer path touches no managed fields; only Dispose releases the responder and
        // the stored disposable.
        if (disposing)
        {
            MessageCodec.DisposeAndClear<ResponderSession>(ref _mResponder);
            MessageCodec.DisposeAndClear<IDisposable>(ref _mDisposable);
        }
    }

    private sealed partial class DisposeContext
    {
        public CompletionCallback callback;
        public ChannelSession owner;
    }

    private sealed partial class ReceiveContext
    {
        public ResultCallback<byte[]> resultCallback;
    }

    private sealed partial class ResponderSession : IDisposable
    {
        private readonly SecureChannelSession _mSession;
        private readonly byte[] _mBytes;
        private readonly ResultCallback<byte[]> _mResult;
        private KeepAliveTimer _mTimer;

        internal ResponderSession(SecureChannelSession session, byte[] bytes, ResultCallback<byte[]> result)
        {
            _mSession = session;
            // AppendCrc returns a new array, so the responder keeps its own framed copy and the
            // caller's bytes stay unchanged.
            _mBytes = FrameCodec.AppendCrc(bytes);
            _mResult = result;
        }

        ~ResponderSession()
        { _Dispose(false); }
    }
}
