/*
 * Sends a message asynchronously with a timeout and retries; EndSend finishes the send and yields
 * a message.
 */
using System;

namespace Ace
{
    public interface ISender
    {
        IAsyncResult BeginSend(IMessage message, Int32 timeout, Int32 retries, AsyncCallback callback, Object state);
        IMessage EndSend(IAsyncResult asyncResult);
    }
}
