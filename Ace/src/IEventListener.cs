/*
 * A listener handed each received message with its device, answering with a Boolean.
 */
using System;
using System.Net.Sockets;

namespace Ace
{
    public interface IEventListener : IListener
    {
        Boolean Received(ISender device, IMessage message);
    }
}
