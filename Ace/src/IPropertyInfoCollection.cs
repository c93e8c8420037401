/*
 * An enumerable set of property metadata, indexed by property id.
 */
using System;
using System.Collections.Generic;

namespace Ace
{
    public interface IPropertyInfoCollection : IEnumerable<IPropertyInfo>
    {
        IPropertyInfo this[String id] { get; }
    }
}
