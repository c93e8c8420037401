/*
 * A factory bound to a driver and a settable text encoding that creates messages by id, reads and
 * writes messages on streams, and holds its own indexed properties.
 */
using System;
using System.Text;

namespace Ace
{
    public interface IMessageFactory
    {
        Encoding Encoding { get; set; }
        IMessageDriver Driver { get; }
        IMessage CreateMessage(String id);
        /// <summary>
        /// LoadMessage reads a message from a stream, and StoreMessage writes one back.
        /// </summary>
        IMessage LoadMessage(System.IO.Stream inputStream);
        void StoreMessage(System.IO.Stream outputStream, IMessage message);
        Object GetProperty(String id, Int32 index, Object aux);
        void SetProperty(String id, Int32 index, Object value);
    }
}
