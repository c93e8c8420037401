/*
 * Exposes the driver's message types from a BinaryIndex, either by name or by walking every
 * record. A name lookup finds the string in the index, maps it to a row through RecordRange and
 * wraps that row. Enumeration wraps each record's position instead, and a new adapter is made on
 * every access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ace;

/// <summary>The message types of the structured driver, found by name through its record table.</summary>
internal sealed class MessageInfoCollection2 : IMessageInfoCollection
{
    private readonly BinaryIndex index;

    internal MessageInfoCollection2(BinaryIndex index)
    {
        this.index = index;
    }

    public IMessageInfo this[string messageName]
    {
        get
        {
            if (messageName == null)
            {
                throw new ArgumentNullException(nameof(messageName), ExceptionMessages.GetText08());
            }
            int row = RecordRange.FindInt(this.index, this.index.FindString(messageName));
            // A negative row means the name has no entry in the record table.
            if (row < 0)
            {
                throw new ArgumentException(ExceptionMessages.GetText27(), nameof(messageName));
            }
            return new MessageInfoAdapter(this.index, row);
        }
    }

    public IEnumerator<IMessageInfo> GetEnumerator()
    {
        // Runs lazily: records are read only as the caller advances the enumerator.
        IEnumerator<ByteReader> records = RecordRange.EnumerateRecords(this.index);
        while (records.MoveNext())
        {
            yield return new MessageInfoAdapter(this.index, records.Current.GetPosition());
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
