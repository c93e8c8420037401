/// <summary>
/// A sender that CallContext can send through: its session id (the protocol type requests must
/// carry) and the channel to a destination.
/// </summary>
internal interface IChannelFactory
{
    int GetSessionId();

    IChannel GetChannel(ChannelKind kind, int address);

    IChannel GetAsyncChannel(ChannelKind kind, int address);
}
