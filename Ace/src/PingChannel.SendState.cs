using System;

internal sealed partial class PingChannel
{
	private sealed partial class SendState
	{
		/// <summary>
		/// Gets the link's turn: the channel holds it until the exchange closes, then the exchange
		/// goes on.
		/// </summary>
		public void OnTurn(IDisposable turn)
		{
			Owner.connection = turn;
			Callback(null);
		}
	}
}
