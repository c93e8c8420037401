/*
 * A message made by a factory and described by an info, holding properties addressed by id and
 * index, each with a PropertyStatus.
 */
using System;

namespace Ace
{
    public interface IMessage
    {
        IMessageFactory Factory { get; }
        Int32 Count { get; set; }
        IMessageInfo Info { get; }
        Boolean Valid { get; }
        /// <summary>
        /// Reads take an extra aux argument that writes do not.
        /// </summary>
        Object GetProperty(String id, Int32 index, Object aux);
        void SetProperty(String id, Int32 index, Object value);
        PropertyStatus GetPropertyStatus(String id, Int32 index);
    }
}
