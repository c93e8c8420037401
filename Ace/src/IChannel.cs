/*
 * One request and reply exchange over a transport, as AsyncRequest drives it: the first call opens
 * the exchange, the second sends the request and waits for its reply (timeout and retries as given
 * to ISender.BeginSend), the third closes it with the reply, or null when the exchange failed.
 */
using System;

internal interface IChannel
{
    void Terminate(byte[] request, CompletionCallback callback);

    void Terminate(byte[] request, int timeout, int retries, ResultCallback<byte[]> callback);

    void Terminate(byte[] request, byte[] reply, CompletionCallback callback);
}

/// <summary>
/// Ends a step; the exception is null on success.
/// </summary>
internal delegate void CompletionCallback(Exception exception);

/// <summary>
/// Ends a step that yields a result; the exception is null on success.
/// </summary>
internal delegate void ResultCallback<T>(T result, Exception exception);

/// <summary>
/// Sends what a KeepAliveTimer waits for, then calls arm(timer) to start the wait.
/// </summary>
internal delegate void Scheduler(object state, Action<object> arm, object timer);

/// <summary>
/// Outcome of a KeepAliveTimer: the reply, or null with the error (null too on a plain timeout).
/// </summary>
internal delegate void ResultHandler(object state, byte[] result, Exception exception);
