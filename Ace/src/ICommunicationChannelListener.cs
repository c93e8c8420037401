/*
 * Callbacks a channel listener receives: data events and unhandled-error events, each with its
 * sender.
 */
using System;

namespace Ace
{
    public interface ICommunicationChannelListener
    {
        void OnData(Object sender, CommunicationChannelDataReceivedEventArgs eventArgs);
        void OnError(Object sender, UnhandledExceptionEventArgs eventArgs);
    }
}
