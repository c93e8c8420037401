/*
 * Exposes the property entries of a BinaryIndex as IPropertyInfo objects, by name through the
 * indexer or in order through enumeration. Every access builds a new info from a LookupTable row,
 * and both GetEnumerator forms share one iterator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Ace;

internal sealed class PropertyInfoCollection : IPropertyInfoCollection, IEnumerable<IPropertyInfo>, IEnumerable
{
    private readonly BinaryIndex index;

    IPropertyInfo IPropertyInfoCollection.this[string name]
    {
        get
        {
            // A name with no string index throws ArgumentNullException, and a name with no
            // matching entry (negative index) throws ArgumentException.
            int nameIndex = this.index.FindString(name);
            if (nameIndex == 0)
            {
                throw new ArgumentNullException(StringTable.Get(868784207), ExceptionMessages.GetText09());
            }
            int entryIndex = LookupTable.FindEntryIndex(this.index, nameIndex);
            if (entryIndex < 0)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), new object[]
                {
                    name
                }), StringTable.Get(868784196));
            }
            LookupTable entry = new LookupTable(this.index.GetRow(entryIndex));
            return entry.CreatePropertyInfo(this.index);
        }
    }

    internal PropertyInfoCollection(BinaryIndex index)
    {
        this.index = index;
    }

    IEnumerator<IPropertyInfo> IEnumerable<IPropertyInfo>.GetEnumerator()
    {
        return this.Enumerate();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.Enumerate();
    }

    /// <summary>
    /// Runs lazily, creating each info on MoveNext; the LookupTable enumerator is disposed when the
    /// loop ends or when the outer enumerator is disposed.
    /// </summary>
    private IEnumerator<IPropertyInfo> Enumerate()
    {
        IPropertyInfo propertyInfo;
        using (IEnumerator<LookupTable> enumerator = LookupTable.EnumerateEntries(this.index))
        {
            while (enumerator.MoveNext())
            {
                propertyInfo = enumerator.Current.CreatePropertyInfo(this.index);
                yield return propertyInfo;
            }
        }
    }
}
