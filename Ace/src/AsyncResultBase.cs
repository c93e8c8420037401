/*
 * Tracks one asynchronous operation whose outcome is either an exception or null. A producer calls
 * Complete once, which records the exception, raises the completed flag, signals any wait handle,
 * runs the subclass hooks and then invokes the callback. A consumer calls GetResult once to block
 * until completion and collect the exception. The wait handle is built only when first requested,
 * so its creation has to cope with racing against Complete.
 */
using System;
using System.Threading;
using Ace = global::weldelin.Ace;

internal abstract class AsyncResultBase : global::System.IAsyncResult {
    private readonly AsyncCallback callback;
    private readonly object state;
    private readonly AtomicFlag completed = new AtomicFlag();
    private readonly AtomicFlag resultTaken = new AtomicFlag();
    private Exception exception;
    private readonly AtomicReference<ManualResetEvent> waitHandle = new AtomicReference<ManualResetEvent>();

    protected AsyncResultBase(AsyncCallback callback, object state) {
        this.callback = callback;
        this.state = state;
    }

    public object AsyncState {
        get {
            return this.state;
        }
    }

    public WaitHandle AsyncWaitHandle {
        get {
            // Threads racing here each build an event, but only one wins the compare-and-set; a
            // losing thread closes its own event and returns the winner's.
            if (this.waitHandle.Get() == null) {
                bool done = this.IsCompleted;
                ManualResetEvent handle = new ManualResetEvent(done);
                if (!this.waitHandle.CompareAndSet(null, handle)) {
                    handle.Close();
                }
                else if (!done && this.IsCompleted) {
                    this.waitHandle.Get().Set();
                }
            }
            return this.waitHandle.Get();
        }
    }

    public bool CompletedSynchronously {
        get {
            return false;
        }
    }

    public bool IsCompleted {
        get {
            return this.completed.IsSet();
        }
    }

    public void Complete(Exception exception) {
        Delegate preserve;
        if (exception != null) {
            // Builds a ThreadStart bound to the exception from a method name held in the string
            // table. Binding failure yields null rather than throwing, and the call is then
            // skipped.
            preserve = Delegate.CreateDelegate(typeof(ThreadStart), exception, StringTable.Get(868784258), false, false);
            if (preserve != null) {
                preserve.DynamicInvoke(new object[0]);
            }
        }
        this.exception = exception;
        // The exception is stored before the flag is raised, so a reader that sees completion also
        // finds the exception.
        this.completed.Exchange(true);
        ManualResetEvent handle = this.waitHandle.Get();
        if (handle != null) {
            handle.Set();
        }
        // Succeeded is true when there is no exception or when HandleException returns true.
        this.OnCompletion(exception == null || this.HandleException(exception));
        if (this.callback != null) {
            this.callback.Invoke(this);
        }
    }

    public Exception GetResult() {
        // Only the first call gets past this check; every later call throws.
        if (!this.resultTaken.CompareAndSet(false, true)) {
            throw new global::System.InvalidOperationException(ResourceStrings.GetText1());
        }
        if (!this.IsCompleted) {
            WaitHandle handle = this.AsyncWaitHandle;
            handle.WaitOne();
            handle.Close();
        }
        return this.exception;
    }

    protected abstract bool HandleException(Exception exception);

    protected virtual void OnCompletion(bool succeeded) {
    }
}
