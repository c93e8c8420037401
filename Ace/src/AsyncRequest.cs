/*
 * Runs one request and reply exchange as a chain of channel calls, each started from the callback
 * of the one before. The chain opens the exchange, sends the request and receives the reply,
 * closes with that reply, and then completes with the stored reply. A failure at any step after
 * the opening call closes the exchange with a null reply, ignoring the outcome of that close, and
 * completes with the exception.
 */
using System;
using Ace;

class AsyncRequest<T0> : AsyncResult<byte[]>
    where T0 : class, IChannel
{
    internal readonly T0 channel;
    protected readonly byte[] request;
    protected readonly int offset;
    protected readonly int count;
    private IMessageFactory _mMessageFactory;
    private byte[] _mResult;

    internal AsyncRequest(T0 channel, byte[] request, int offset, int count, AsyncCallback callback, object state)
        : base(callback, state)
    {
        this.channel = channel;
        this.request = request;
        this.offset = offset;
        this.count = count;
    }

    internal IMessageFactory GetMessageFactory()
    {
        return _mMessageFactory;
    }

    internal void SetMessageFactory(IMessageFactory messageFactory)
    {
        _mMessageFactory = messageFactory;
    }

    protected internal byte[] GetResponseData()
    {
        return _mResult;
    }

    protected internal void SetResponseData(byte[] result)
    {
        _mResult = result;
    }

    /// <summary>
    /// An exception thrown synchronously here completes the request instead of reaching the caller.
    /// </summary>
    internal virtual void Start()
    {
        try
        {
            channel.Terminate(request, new CompletionCallback(_Delimit));
        }
        catch (Exception e) { this.Complete(e); }
    }

    /// <summary>
    /// Only AtsFaultException counts as handled, which sets the flag passed to OnCompleted.
    /// </summary>
    protected override bool IsHandledException(Exception exception)
    {
        return exception is Ace.Ats.AtsFaultException;
    }

    private static void _Ignore(Exception _)
    {
    }

    private void _Delimit(Exception exception)
    {
        if (null != exception)
        {
            // Best-effort close: its callback ignores errors and any exception it throws is
            // swallowed, so the original exception is what completes the request.
            try { channel.Terminate(request, null, new CompletionCallback(_Ignore)); }
            catch (Exception) { }
            this.Complete(exception);
        }
        else
            try
            {
                channel.Terminate(request, offset, count, new ResultCallback<byte[]>(_Result));
            }
            catch (Exception e) { this.Complete(e); }
    }

    private void _Result(byte[] result, Exception exception)
    {
        if (null != exception)
        {
            try { channel.Terminate(request, null, new CompletionCallback(_Ignore)); }
            catch (Exception) { }
            this.Complete(exception);
        }
        else
        {
            try
            {
                // The reply is stored before the closing call because _End reads it back once that
                // call succeeds.
                this.SetResponseData(result);
                channel.Terminate(request, result, new CompletionCallback(_End));
            }
            catch (Exception e) { this.Complete(e); }
        }
    }

    private void _End(Exception exception)
    {
        if (null != exception)
        {
            this.Complete(exception);
            return;
        }

        this.SetResult(this.GetResponseData());
    }
}
