/*
 * A classic panel reached over one communication channel. The link is a PingChannel filtering on
 * the panel id: requests go out as classic frames through ChannelWriter (or CommunicationSession
 * for RAS/DGP-addressed requests), the reply completes EndSend, the ping settings keep the link
 * alive, and the connection-state, exception and event listeners get their notifications through
 * a ListenerDispatcher bound to this panel.
 */
using System;

namespace Ace.Ats
{
	public class AtsClassicPanel : ISender, IChannelFactory
	{
		private readonly PingChannel handler;
		private readonly ListenerDispatcher listeners;

		public AtsClassicPanel(ClassicAddressingMode addressingMode, int panelId)
		{
			handler = new PingChannel(0, panelId);
			listeners = ListenerDispatcher.ForSender(this);
			handler.SetErrorHandler(listeners);
		}

		/// <summary>
		/// Decodes the replies and the unsolicited messages; its driver's protocol type is the one
		/// that requests must carry.
		/// </summary>
		public IMessageFactory EventMessageFactory
		{
			get { return handler.GetMessageFactory(); }
			set { handler.SetMessageFactory(value); }
		}

		public PingSettings PingSettings
		{
			get { return handler.GetPingSettings(); }
			set { handler.SetPingSettings(value); }
		}

		public ClassicPollingMode Polling
		{
			get { return handler.PollingMode; }
			set { handler.PollingMode = value; }
		}

		public ICommunicationChannel Channel
		{
			get { return handler.GetChannel(); }
		}

		public void Open(ICommunicationChannel channel, bool ownsChannel)
		{
			handler.AttachChannel(channel, ownsChannel);
			if (!handler.GetPingSettings().IsDisabled)
				handler.RestartPing();
		}

		public void Close()
		{
			handler.DetachChannel();
		}

		public void AddListener(IListener listener)
		{
			listeners.AddListener(listener);
		}

		public void RemoveListener(IListener listener)
		{
			listeners.RemoveListener(listener);
		}

		public IAsyncResult BeginSend(IMessage message, int timeout, int retries, AsyncCallback callback, object state)
		{
			return new CallContext(this, ChannelKind.Broadcast, 0).BeginSend(message, timeout, retries, callback, state);
		}

		public IMessage EndSend(IAsyncResult asyncResult)
		{
			return CallContext.EndReceive(asyncResult);
		}

		int IChannelFactory.GetSessionId()
		{
			IMessageFactory factory = EventMessageFactory;
			return factory == null ? 0 : factory.Driver.ProtocolType;
		}

		IChannel IChannelFactory.GetChannel(ChannelKind kind, int address)
		{
			if (kind == ChannelKind.Broadcast)
				return new ChannelWriter(handler);
			return new CommunicationSession(handler, kind, address);
		}

		IChannel IChannelFactory.GetAsyncChannel(ChannelKind kind, int address)
		{
			return ((IChannelFactory)this).GetChannel(kind, address);
		}
	}
}
