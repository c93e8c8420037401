/*
 * A byte channel that lets listeners register and unregister and writes part of a caller's buffer.
 */
using System;

namespace Ace
{
    public interface ICommunicationChannel
    {
        /// <summary>
        /// Add and remove each report their outcome as a Boolean.
        /// </summary>
        Boolean AddListener(ICommunicationChannelListener listener);
        Boolean RemoveListener(ICommunicationChannelListener listener);
        /// <summary>
        /// Writes count bytes from buffer, starting at offset.
        /// </summary>
        void Write(Byte[] buffer, Int32 offset, Int32 count);
    }
}
