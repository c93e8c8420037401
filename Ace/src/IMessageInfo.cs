/*
 * Metadata for one message kind: its id, attributes and property descriptions.
 */
using System;

namespace Ace
{
    public interface IMessageInfo
    {
        String Id { get; }
        IAttributeCollection Attributes { get; }
        IPropertyInfoCollection Properties { get; }
    }
}
