/*
 * Presents the properties of one index row as a named, enumerable collection. The indexer runs a
 * chain of lookups: name to string index, string index to key row in the row's table, key number
 * to descriptor row, and finally to an IPropertyInfo. Enumeration skips the name lookups and
 * builds an info for each row the locator yields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

sealed class PropertyCollection : Ace.IPropertyInfoCollection, IEnumerable<Ace.IPropertyInfo>
{
    readonly BinaryIndex index;
    readonly RecordLocator locator;
    internal PropertyCollection(BinaryIndex binaryIndex, int row)
    {
        index = binaryIndex;
        locator = new RecordLocator(binaryIndex.GetRow(row));
    }

    Ace.IPropertyInfo Ace.IPropertyInfoCollection.this[string name]
    {
        get
        {
            var nameIndex = index.FindString(name);
            // A zero string index means the name is unknown. It is reported as
            // ArgumentNullException, while the two later misses use ArgumentException.
            if (nameIndex == 0)
                throw new ArgumentNullException(StringTable.sp(868784227), ExceptionMessages.GetText09());
            var keyRow = locator.OpenTable(index).FindIndex(index, nameIndex);
            // A negative row from either lookup means this row's table has no property with that
            // name.
            if (keyRow < 0)
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), name), StringTable.sp(868784280));
            var key = new FieldKey(index.GetRow(keyRow));
            var row = locator.FindRowIndex(index, key.GetNumber());
            if (row < 0)
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), name), StringTable.sp(868784269));
            var descriptor = new PropertyDescriptor(index.GetRow(row));
            return descriptor.CreatePropertyInfo(index, locator);
        }
    }

    IEnumerator<Ace.IPropertyInfo> IEnumerable<Ace.IPropertyInfo>.GetEnumerator()
    {
        return EnumerateProperties();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return EnumerateProperties();
    }

    IEnumerator<Ace.IPropertyInfo> EnumerateProperties()
    {
        // The iterator runs lazily, so no rows are read until the first MoveNext, and each info is
        // built on demand.
        var rows = locator.GetRows(index);
        while (rows.MoveNext())
        {
            yield return rows.Current.CreatePropertyInfo(index, locator);
        }
    }
}
