/*
 * A driver exposing a protocol type, attributes, and message and property metadata, and creating
 * factories.
 */
using System;

namespace Ace
{
    public interface IMessageDriver
    {
        Int32 ProtocolType { get; }
        IAttributeCollection Attributes { get; }
        IMessageInfoCollection Messages { get; }
        IPropertyInfoCollection Properties { get; }
        IMessageFactory CreateFactory();
    }
}
