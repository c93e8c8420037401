/*
 * Each Schedule call runs the handler once, with null, after the delay. Pending timers are kept in
 * a static list so they stay referenced until they fire. When a timer fires, its disposal and
 * removal are queued to the thread pool before the handler runs.
 */
using System.Collections.Generic;
using System.Threading;

sealed class TimerScheduler
{
    readonly ExceptionHandler handler;

    public TimerScheduler(ExceptionHandler callback)
    {
        handler = callback;
    }

    static readonly List<Timer> timers = new List<Timer>();

    public void Schedule(int delay)
    {
        Timer timer = null;
        try
        {
            // This constructor starts the timer disabled and passes the timer itself as the
            // callback state, which is why DisposeTimer casts the state to Timer.
            timer = new Timer(OnTimer);
        }
        finally
        {
            if (timer != null)
            {
                var sync = timers;
                lock (sync)
                {
                    timers.Add(timer);
                }
                // A period of -1 makes the timer fire once. The timer is started only after it is
                // in the list, so the removal cannot run before the add.
                timer.Change(delay, -1);
            }
        }
    }

    static void DisposeTimer(object state)
    {
        var timer = (Timer)state;
        timer.Dispose();
        var sync = timers;
        lock (sync)
        {
            timers.Remove(timer);
        }
    }

    void OnTimer(object state)
    {
        ThreadPool.QueueUserWorkItem(DisposeTimer, state);
        handler(null);
    }
}
