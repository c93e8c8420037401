/*
 * Wraps another channel and adds the destination address header through MessageCodec.Encode, but
 * only for messages sent on the request-with-reply path. The other two calls pass through
 * unchanged.
 */
using System;




internal sealed class EncodingChannel: IChannel
{

	private readonly IChannel baseChannel;
	private readonly ChannelKind dstAddressType;
	private readonly int dstAddress;

    internal EncodingChannel
    (
        IChannel baseTerminate,
        ChannelKind dstAddressType,
        int dstAddress
    )
	{
		baseChannel = baseTerminate;
		this.dstAddressType = dstAddressType;
		this.dstAddress = dstAddress;
	}

    #region IChannel Members

    void IChannel.Terminate
    (
        byte[] messageOrNull,
        CompletionCallback callback
    )
	{
		baseChannel.Terminate(messageOrNull, callback);
	}

	void IChannel.Terminate
    (
        byte[] messageOrNull,
        int badOffset,
        int badLength,
        ResultCallback<byte[]> buildCallback
    )
	{
		try {
			// Encoding always uses the broadcast wrapping, so a Broadcast destination kind makes
			// Encode throw, and the error goes to buildCallback.
			messageOrNull = MessageCodec.Encode(dstAddressType, dstAddress, true, messageOrNull);
		} catch(Exception error) {
			buildCallback(null, error);
			return;
		}
		baseChannel.Terminate(messageOrNull, badOffset, badLength, buildCallback);
	}

	void IChannel.Terminate
	(
		byte[] requestOrNull,
		byte[] messageOrNull,
		CompletionCallback callback
	)
	{
		baseChannel.Terminate(requestOrNull, messageOrNull, callback);
	}

    #endregion
}
