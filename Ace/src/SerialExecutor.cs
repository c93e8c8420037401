/*
 * Runs posted actions one at a time in posting order. The first action of a chain starts on a
 * thread-pool thread, and each later one runs on the thread that disposes the previous action's
 * Releaser. A running flag marks an active chain and is cleared under the queue lock when the
 * queue is found empty.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal sealed class SerialExecutor
{
    private readonly AtomicFlag running = new AtomicFlag(false);

    private readonly Queue<Action<IDisposable>> queue = new Queue<Action<IDisposable>>();

    public SerialExecutor()
    {
    }

    /// <summary>
    /// Takes the running flag if it is free; disposing the returned Releaser then runs the queued
    /// actions. Null means a chain is already active.
    /// </summary>
    public IDisposable TryEnter()
    {
        if (!this.running.CompareAndSet(false, true))
        {
            return null;
        }
        return new SerialExecutor.Releaser(this);
    }

    public void Post(Action<IDisposable> action)
    {
        IDisposable disposable = null;
        lock (this.queue)
        {
            this.queue.Enqueue(action);
            // Done under the lock, so a RunNext that finds the queue empty and this post cannot
            // both leave the new action waiting.
            disposable = this.TryEnter();
        }
        if (disposable != null)
        {
            ThreadPool.QueueUserWorkItem(state => ((IDisposable)state).Dispose(), disposable);
        }
    }

    private void RunNext()
    {
        Action<IDisposable> action = null;
        lock (this.queue)
        {
            if (this.queue.Count > 0)
            {
                action = this.queue.Dequeue();
            }
            else
            {
                this.running.CompareAndSet(true, false);
            }
        }
        if (action != null)
        {
            action(new SerialExecutor.Releaser(this));
        }
    }

    private sealed class Releaser : IDisposable
    {
        private SerialExecutor owner;

        internal Releaser(SerialExecutor owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The exchange lets only the first Dispose start the next action; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            SerialExecutor executor = System.Threading.Interlocked.Exchange<SerialExecutor>(ref this.owner, null);
            if (executor != null)
            {
                GC.SuppressFinalize(this);
                executor.RunNext();
            }
        }
    }
}
