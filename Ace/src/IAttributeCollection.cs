/*
 * Read-only lookup of string values by attribute name, also enumerable as strings.
 */
using System;
using System.Collections.Generic;

namespace Ace
{
    public interface IAttributeCollection : IEnumerable<String>
    {
        String this[String attribute] { get; }
    }
}
