/*
 * An advanced panel reached over one communication channel through a SecureChannelSession (SLIP
 * framing, AES-CTR once a key is set). Requests go through ChannelSession; the listeners are
 * notified through a ListenerDispatcher bound to this panel.
 */
using System;

namespace Ace.Ats
{
	public class AtsAdvancedPanel : ISender, IChannelFactory
	{
		private readonly ListenerDispatcher listeners;
		private readonly SecureChannelSession session;

		public AtsAdvancedPanel()
		{
			listeners = ListenerDispatcher.ForSender(this);
			// RAS 1..16 and DGP 1..15, the ranges MessageCodec.Encode addresses.
			session = new SecureChannelSession(new FrameLimits(16, 15), listeners);
		}

		public IMessageFactory EventMessageFactory
		{
			get { return session.GetMessageFactory(); }
			set { session.SetMessageFactory(value); }
		}

		public void Open(ICommunicationChannel channel, bool ownsChannel)
		{
			session.AttachChannel(channel, ownsChannel);
		}

		public void Close()
		{
			session.DetachChannel();
		}

		public void SetEncryptionKey(byte[] key)
		{
			session.SetCipherKey(key);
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
			return new ChannelSession(session);
		}

		IChannel IChannelFactory.GetAsyncChannel(ChannelKind kind, int address)
		{
			return new ChannelSession(session);
		}
	}
}
