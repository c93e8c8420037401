/*
 * The wait sources of WorkDispatcher and the calls that change its list. Sources are added and
 * removed only on the worker thread (through Post), and each change bumps version so Run rebuilds
 * its handle array. Job runs one posted callback on the worker and hands its exception back to the
 * posting thread.
 */
using System;
using System.Reflection;
using System.Threading;

internal sealed partial class WorkDispatcher
{
	private sealed partial class WaitHandler
	{
		public WaitHandle GetHandle()
		{
			return this.handle;
		}
		public void Execute()
		{
			this.callback();
		}
	}
	private sealed partial class Job
	{
		/// <summary>
		/// Runs the callback on the worker thread and waits for it; one caller at a time.
		/// </summary>
		internal void Invoke(WorkDispatcher.WorkCallback callback)
		{
			lock (this.syncRoot)
			{
				this.pending = callback;
				this.error = null;
				this.completed.Reset();
				this.requested.Set();
				this.completed.WaitOne();
				Exception failure = this.error;
				this.pending = null;
				this.error = null;
				if (failure != null)
				{
					throw WorkDispatcher.Job.WrapException(failure);
				}
			}
		}
		public WaitHandle GetHandle()
		{
			return this.requested;
		}
		public void Execute()
		{
			this.requested.Reset();
			try
			{
				this.pending();
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				this.error = ex;
			}
			finally
			{
				this.completed.Set();
			}
		}
		internal static Exception WrapException(Exception ex)
		{
			return new TargetInvocationException(ex);
		}
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.requested.Close();
				this.completed.Close();
			}
		}
	}
	private sealed partial class WaitState
	{
		/// <summary>
		/// Removes the source of this handle.
		/// </summary>
		internal void Wait()
		{
			for (int i = this.owner.sources.Count - 1; i > 0; i--)
			{
				if (this.owner.sources[i].GetHandle() == this.handle)
				{
					this.owner.sources.RemoveAt(i);
					this.owner.version++;
				}
			}
		}
	}
	private sealed partial class WaitContext
	{
		/// <summary>
		/// Adds a source that runs the callback each time the handle is signaled; signaled tells
		/// whether it already was.
		/// </summary>
		internal void Wait()
		{
			this.signaled = this.handle.WaitOne(0, false);
			this.owner.sources.Add(new WorkDispatcher.WaitHandler(this.handle, this.callback));
			this.owner.version++;
		}
	}
}
