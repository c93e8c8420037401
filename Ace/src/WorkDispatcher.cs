/*
 * Runs callbacks on one background thread that waits on a list of wait sources and runs each one
 * whose handle is signaled. Post runs a callback at once when called on that thread, and otherwise
 * hands it to the internal Job, which is always the first source. The worker rebuilds its handle
 * array whenever version no longer matches the value it read at the start of a round. Sources must
 * therefore stay in the same order as the handles built from them.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal sealed partial class WorkDispatcher : IDisposable
{
	internal delegate void WorkCallback();
	/// <summary>
	/// Pairs a handle with the work to run once it is signaled. Run relies on the list position
	/// matching the handle array position.
	/// </summary>
	private interface IWaitSource
	{
		WaitHandle GetHandle();
		void Execute();
	}
	private sealed partial class WaitHandler : WorkDispatcher.IWaitSource
	{
		private readonly WaitHandle handle;
		private readonly WorkDispatcher.WorkCallback callback;
		internal WaitHandler(WaitHandle handle, WorkDispatcher.WorkCallback callback)
		{
			this.handle = handle;
			this.callback = callback;
		}
	}
	private sealed partial class Job : WorkDispatcher.IWaitSource, IDisposable
	{
		private WorkDispatcher.WorkCallback pending;
		private Exception error;
		private readonly object syncRoot = new object();
		private readonly ManualResetEvent requested = new ManualResetEvent(false);
		private readonly ManualResetEvent completed = new ManualResetEvent(false);
		~Job()
		{
			this.Dispose(false);
		}
		public void Dispose()
		{
			this.Dispose(false);
			GC.SuppressFinalize(this);
		}
	}
	private sealed partial class WaitState
	{
		public WaitHandle handle;
		public WorkDispatcher owner;
	}
	private sealed partial class WaitContext
	{
		public WaitHandle handle;
		public WorkDispatcher.WorkCallback callback;
		public bool signaled;
		public WorkDispatcher owner;
	}
	private readonly Thread worker;
	/// <summary>
	/// Run reads this at the start of each round; a different value makes the worker rebuild its
	/// handle array.
	/// </summary>
	private int version;
	private readonly IList<WorkDispatcher.IWaitSource> sources = new List<WorkDispatcher.IWaitSource>();
	private readonly WorkDispatcher.Job job = new WorkDispatcher.Job();
	internal WorkDispatcher()
	{
		// The job is added before the thread starts, so the worker's first handle array already
		// holds it.
		this.sources.Add(this.job);
		this.worker = new Thread(new ThreadStart(this.Run));
		// A background thread does not keep the process alive.
		this.worker.IsBackground = true;
		this.worker.Start();
	}
	~WorkDispatcher()
	{
		this.Dispose(false);
	}
	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}
	internal bool WaitFor(WaitHandle handle, WorkDispatcher.WorkCallback callback)
	{
		WorkDispatcher.WaitContext context = new WorkDispatcher.WaitContext();
		context.owner = this;
		context.handle = handle;
		context.callback = callback;
		context.signaled = false;
		this.Post(new WorkDispatcher.WorkCallback(context.Wait));
		// Read right after Post returns, so it reflects only what context.Wait has set by then.
		return context.signaled;
	}
	internal void WaitFor(WaitHandle handle)
	{
		WorkDispatcher.WaitState state = new WorkDispatcher.WaitState();
		state.owner = this;
		state.handle = handle;
		this.Post(new WorkDispatcher.WorkCallback(state.Wait));
	}
	internal void Post(WorkDispatcher.WorkCallback callback)
	{
		// Calls made on the worker thread run inline rather than through the job. A thread abort
		// is swallowed, and other exceptions are wrapped by Job.WrapException.
		if (Thread.CurrentThread == this.worker)
		{
			try
			{
				callback();
				return;
			}
			catch (ThreadAbortException)
			{
				return;
			}
			catch (Exception ex)
			{
				throw WorkDispatcher.Job.WrapException(ex);
			}
		}
		this.job.Invoke(callback);
	}
	private static WaitHandle[] CollectHandles(IList<WorkDispatcher.IWaitSource> items)
	{
		WaitHandle[] array = new WaitHandle[items.Count];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = items[i].GetHandle();
		}
		return array;
	}
	private void Run()
	{
		try
		{
			while (true)
			{
				int current = this.version;
				WaitHandle[] array = WorkDispatcher.CollectHandles(this.sources);
				while (current == this.version)
				{
					// After any handle signals, every handle is polled with a zero timeout, so
					// several signaled sources are all served in one pass, in list order.
					WaitHandle.WaitAny(array);
					for (int i = 0; i < array.Length; i++)
					{
						if (current != this.version)
						{
							break;
						}
						if (array[i].WaitOne(0, false))
						{
							try
							{
								// Exceptions from a source are swallowed so that one failing
								// callback does not stop the worker.
								this.sources[i].Execute();
							}
							catch (ThreadAbortException)
							{
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}
		}
		catch (ThreadAbortException)
		{
		}
	}
	private void Dispose(bool disposing)
	{
		if (disposing)
		{
			// The abort is caught in Run, so the thread ends quietly. The finalizer path, with
			// disposing false, does nothing.
			this.worker.Abort();
			this.job.Dispose();
		}
	}
}
