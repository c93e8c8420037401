/*
 * Sends a request, waits on a one-shot timer, and resends a fixed number of times before reporting
 * a timeout. Complete, Fail, the final timeout and a throwing request race to set the result, and
 * only the first one to set it invokes the callback. The current Timer sits in an atomic
 * reference, so a timer from an earlier attempt sees that it was replaced and does nothing.
 */
using System;
using System.Threading;

internal sealed class RetryTimer : IDisposable
{
    private readonly ContinuationHandler request;

    private readonly int timeout;

    private readonly AtomicReference<byte[]> result = new AtomicReference<byte[]>();

    private readonly AtomicReference<Timer> timer = new AtomicReference<Timer>();

    private readonly ResultHandler callback;

    private readonly object state;

    private int retriesLeft;

    private static readonly byte[] NoResult = new byte[0];

    public RetryTimer(int timeout, int retries, ContinuationHandler request, ResultHandler callback, object state)
    {
        this.request = request;
        this.timeout = timeout;
        this.retriesLeft = retries;
        this.callback = callback;
        this.state = state;
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void Start()
    {
        this.Send();
    }

    /// <summary>
    /// Disposes any pending timer whether or not this call won the race, so a late response still
    /// stops further retries.
    /// </summary>
    public void Complete(byte[] data)
    {
        bool first = this.result.CompareAndSet(null, data ?? NoResult);
        Timer current = this.timer.Exchange(null);
        if (current != null)
        {
            current.Dispose();
        }
        if (first)
        {
            this.callback(this.state, data, null);
        }
    }

    public void Fail(Exception error)
    {
        bool first = this.result.CompareAndSet(null, NoResult);
        Timer current = this.timer.Exchange(null);
        if (current != null)
        {
            current.Dispose();
        }
        if (first)
        {
            this.callback(this.state, null, error);
        }
    }

    /// <summary>
    /// The state is the Timer itself. If that timer is no longer current, a result or a newer
    /// attempt replaced it. A timeout with no retries left calls back with neither data nor error.
    /// </summary>
    private void OnTimeout(object timerState)
    {
        Timer current = (Timer)timerState;
        if (!this.timer.CompareAndSet(current, null))
        {
            return;
        }
        current.Dispose();
        if (this.retriesLeft > 0)
        {
            this.retriesLeft--;
            this.Send();
            return;
        }
        if (this.result.CompareAndSet(null, NoResult))
        {
            this.callback(this.state, null, null);
        }
    }

    private void ArmTimer(object timerState)
    {
        Timer current = (Timer)timerState;
        if (current != this.timer.Get())
        {
            return;
        }
        try
        {
            // The period of -1 makes the timer fire once. A timer disposed meanwhile by Complete
            // or Fail throws ObjectDisposedException here, which is ignored.
            current.Change(this.timeout, -1);
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private void Send()
    {
        // Timer(TimerCallback) creates an unarmed timer whose state is the timer itself, which
        // OnTimeout and ArmTimer rely on. The result check after installing the timer drops it
        // again when a result arrived meanwhile.
        Timer current = new Timer(new TimerCallback(this.OnTimeout));
        this.timer.CompareAndSet(null, current);
        if (this.result.Get() != null)
        {
            this.timer.CompareAndSet(current, null);
            current.Dispose();
            return;
        }
        try
        {
            this.request(this.state, new Action<object>(this.ArmTimer), current);
        }
        catch (Exception ex)
        {
            this.timer.CompareAndSet(current, null);
            current.Dispose();
            if (this.result.CompareAndSet(null, NoResult))
            {
                this.callback(this.state, null, ex);
            }
        }
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            Timer current = this.timer.Exchange(null);
            if (current != null)
            {
                current.Dispose();
            }
        }
    }
}
