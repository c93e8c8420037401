/*
 * The wait of one addressed request: a KeepAliveTimer whose every try writes the frame through the
 * transport and that the transport completes with the next frame from the panel. A timeout ends
 * the request with no reply.
 */
using System;
using System.Threading;

internal sealed partial class CommunicationSession
{
	private sealed partial class FrameSender
	{
		internal void StartWaitCall(int timeout, int retries)
		{
			timer = new KeepAliveTimer(timeout, retries, new Scheduler(Send), new ResultHandler(OnResult), null);
			transport.SetPendingRequest(timer);
			timer.Start();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Send(object state, Action<object> arm, object waitTimer)
		{
			byte[] data = transport.EncryptFrame(frame);
			transport.WriteToChannel(data, 0, data.Length);
			arm(waitTimer);
		}

		private void OnResult(object state, byte[] reply, Exception error)
		{
			transport.ClearPendingRequest(timer);
			errorCallback(reply, error);
		}

		private void Dispose(bool disposing)
		{
			if(!disposing) return;
			KeepAliveTimer current = Interlocked.Exchange(ref timer, null);
			if(current == null) return;
			transport.ClearPendingRequest(current);
			current.Dispose();
		}
	}
}
