/// <summary>
/// Destination of a request: the panel itself, a RAS (1..16) or a DGP (1..15) behind it.
/// </summary>
internal enum ChannelKind
{
    Broadcast,
    RAS,
    DGP,
}
