/*
 * Adapts two delegates to ICommunicationChannelListener: OnData and OnError pass their sender and
 * arguments unchanged to the handler given for each.
 */
using System;

namespace Ace.Communication
{
	/// <summary>
	/// A channel listener made of two handlers, for data and for failures.
	/// </summary>
	internal sealed class ChannelListener : ICommunicationChannelListener
	{
		private readonly EventHandler<CommunicationChannelDataReceivedEventArgs> dataHandler;
		private readonly UnhandledExceptionEventHandler errorHandler;

		/// <summary>
		/// Both handlers are stored as given and invoked directly on the caller's thread, with no
		/// filtering.
		/// </summary>
		internal ChannelListener(EventHandler<CommunicationChannelDataReceivedEventArgs> dataHandler, UnhandledExceptionEventHandler errorHandler)
		{
			this.dataHandler = dataHandler;
			this.errorHandler = errorHandler;
		}

		public void OnData(object sender, CommunicationChannelDataReceivedEventArgs eventArgs)
		{
			this.dataHandler(sender, eventArgs);
		}

		public void OnError(object sender, UnhandledExceptionEventArgs eventArgs)
		{
			this.errorHandler(sender, eventArgs);
		}
	}
}
