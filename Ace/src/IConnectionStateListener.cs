/*
 * A listener told whether a device, seen as an ISender, is online or offline.
 */
using System;

namespace Ace
{
    public interface IConnectionStateListener : IListener
    {
        void ConnectionState(ISender device, Boolean online);
    }
}
