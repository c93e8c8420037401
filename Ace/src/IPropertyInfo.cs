/*
 * Metadata for one property: its id and its attributes.
 */
using System;

namespace Ace
{
    public interface IPropertyInfo
    {
        String Id { get; }
        IAttributeCollection Attributes { get; }
    }
}
