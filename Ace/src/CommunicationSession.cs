/*
 * Adapts a ChannelHandlerBase transport to IChannel for one addressed destination. A request that
 * expects a reply is address-encoded and handed to a new FrameSender, which builds the transport
 * frame and starts the wait. Only the latest sender is kept. Sending the reply or disposing the
 * session disposes it.
 */
using System;








internal sealed partial class CommunicationSession: IChannel, IDisposable
{
    #region Члены данных

    private readonly ChannelHandlerBase transport;
	private readonly ChannelKind dstAddressType;
	private readonly int dstAddress;
	private FrameSender sender;

    #endregion

    #region Конструирование

    internal CommunicationSession
    (
        ChannelHandlerBase transport,
        ChannelKind dstAddressType,
        int dstAddress
    )
	{
		this.transport = transport;
		this.dstAddressType = dstAddressType;
		this.dstAddress = dstAddress;
	}

	~CommunicationSession
	(
	)
	{
		Dispose(false);
	}

    #endregion

    #region IChannel Members

    void IChannel.Terminate
    (
        byte[] messageOrNull,
        CompletionCallback callback
    )
	{
		transport.SendMessage(messageOrNull, callback);
	}

	void IChannel.Terminate
    (
        byte[] messageOrNull,
        int badOffset,
        int badLength,
        ResultCallback<byte[]> buildCallback
    )
	{
		// Any earlier wait is disposed before a new one starts, so a new request replaces the
		// previous wait.
		IDisposable PrevWCHandle = sender;
		if(PrevWCHandle != null) PrevWCHandle.Dispose();

		try {
			messageOrNull = MessageCodec.Encode(dstAddressType, dstAddress, true, messageOrNull);
		} catch(Exception error) {
			buildCallback(null, error);
			return;
		}
		sender = new FrameSender(transport, messageOrNull, buildCallback);
		sender.StartWaitCall(badOffset, badLength);
	}

	void IChannel.Terminate
    (
        byte[] requestOrNull,
        byte[] messageOrNull,
        CompletionCallback callback
    )
	{
		// The wait is ended before the reply is handed to the transport. The field keeps the
		// disposed sender until the next request or Dispose.
		IDisposable WCHandle = sender;
		if(WCHandle != null) WCHandle.Dispose();
		transport.SendMessage(requestOrNull, messageOrNull, callback);
	}

    #endregion

    #region IDisposable Members

    void IDisposable.Dispose
    (
    )
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	// Переименованный IDisposable.Dispose
	private void Dispose
	(
        bool isExplicit
    )
	{
		// The finalizer path touches no managed objects, because the sender may already have been
		// finalized.
		if(!isExplicit) return;
		MessageCodec.DisposeAndClear(ref sender);
	}

    #endregion

    #region Вложенные типы

    private sealed partial class FrameSender: IDisposable
	{
		private readonly ChannelHandlerBase transport;
		private readonly byte[] frame;
		private readonly ResultCallback<byte[]> errorCallback;

		private KeepAliveTimer timer;


		internal FrameSender
		(
            ChannelHandlerBase transport,
            byte[] messageOrNull,
            ResultCallback<byte[]> transportErrorCallback
        )
		{
			this.transport = transport;
			// With PingingChannel2 as the transport, building the frame here consumes its pending
			// emergency request.
			frame = this.transport.CreateFrameWithPayload(messageOrNull);
			errorCallback = transportErrorCallback;
		}

        ~FrameSender
		(
		)
		{
			Dispose(false);
		}
	}

    #endregion
}
