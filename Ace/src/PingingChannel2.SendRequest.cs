using System;

internal sealed partial class PingingChannel2
{
	private sealed partial class SendRequest
	{
		/// <summary>
		/// Gets the connection's turn: the session keeps it until the reply is sent, then the
		/// exchange goes on.
		/// </summary>
		internal void Run(IDisposable turn)
		{
			owner.pendingLock = turn;
			callback(null);
		}
	}
}
