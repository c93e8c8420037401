/*
 * An enumerable set of message metadata, indexed by message name.
 */
using System;
using System.Collections.Generic;

namespace Ace
{
    public interface IMessageInfoCollection : IEnumerable<IMessageInfo>
    {
        IMessageInfo this[String messageName] { get; }
    }
}
