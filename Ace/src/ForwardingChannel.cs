/*
 * Wraps another channel for requests that go out without the broadcast wrapping: a request that
 * expects a reply gets only the destination address header (MessageCodec.Encode with isBroadcast
 * false, so a Broadcast destination is allowed). The other two calls pass through unchanged.
 */
using System;

internal sealed class ForwardingChannel : IChannel
{
    private readonly IChannel baseChannel;
    private readonly ChannelKind dstAddressType;
    private readonly int dstAddress;

    internal ForwardingChannel(IChannel baseChannel, ChannelKind dstAddressType, int dstAddress)
    {
        this.baseChannel = baseChannel;
        this.dstAddressType = dstAddressType;
        this.dstAddress = dstAddress;
    }

    void IChannel.Terminate(byte[] request, CompletionCallback callback)
    {
        baseChannel.Terminate(request, callback);
    }

    void IChannel.Terminate(byte[] request, int timeout, int retries, ResultCallback<byte[]> callback)
    {
        byte[] encoded;
        try
        {
            encoded = MessageCodec.Encode(dstAddressType, dstAddress, false, request);
        }
        catch (Exception error)
        {
            callback(null, error);
            return;
        }
        baseChannel.Terminate(encoded, timeout, retries, callback);
    }

    void IChannel.Terminate(byte[] request, byte[] reply, CompletionCallback callback)
    {
        baseChannel.Terminate(request, reply, callback);
    }
}
