using Ace;

/// <summary>
/// Merges replies into one message; Add returns false when the reply would not fit.
/// </summary>
internal interface IMessageBuilder
{
    bool Add(IMessage reply, int responseCount);

    IMessage ToMessage();
}
