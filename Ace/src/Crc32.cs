/*
 * Computes reflected, table-driven CRCs for any nonzero polynomial. Tables are cached per
 * polynomial behind weak references, so they can be collected when unused. Each table holds 256
 * byte entries, then the initial register value at index 256 and the polynomial at 257. Every
 * method steps the register one byte at a time through it. For 0xA001 the initial value is 0xFFFF,
 * and no final XOR is applied.
 */
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>Provides a table driven, reflected Cyclic Redundancy Check (CRC) for a given polynomial.</summary>
internal struct Crc32
{
    private readonly uint[] _lookupTable;

    /// <summary>Initializes a new instance of the Crc32 structure.</summary>
    /// <param name="polynomial">The reflected polynomial used to generate the lookup table.</param>
    public Crc32(Int32 polynomial)
    {
        if (polynomial == 0)
            throw new ArgumentException(ResourceStrings.GetErrorMessage(), StringTable.uf(-696837877));

        _lookupTable = GetLookupTable((UInt32)polynomial);
    }

    /// <summary>
    /// Replaced and never edited in place, so readers can look up entries without locks while
    /// GetLookupTable swaps in a new copy.
    /// </summary>
    private static Dictionary<UInt32, WeakReference> _lookupTables = new Dictionary<UInt32, WeakReference>();

    /// <summary>Gets the initial value, all bits up to the highest bit of the polynomial set.</summary>
    public Int32 CurrentCrc()
    {
        return (Int32)_lookupTable[256];
    }

    /// <summary>Computes the CRC of the whole array.</summary>
    public static Int32 ComputeCrc(Int32 polynomial, Byte[] data)
    {
        return ComputeCrcRange(polynomial, data, 0, data.Length);
    }

    /// <summary>Computes the CRC of a part of the array.</summary>
    public static Int32 ComputeCrcRange(Int32 polynomial, Byte[] data, Int32 offset, Int32 count)
    {
        if (polynomial == 0)
            throw new ArgumentException(ResourceStrings.GetErrorMessage(), StringTable.uf(-696837858));

        UInt32[] lookupTable = GetLookupTable((UInt32)polynomial);
        UInt32 crc = lookupTable[256];

        while (count-- > 0)
            crc = lookupTable[(crc ^ data[offset++]) & 0xFF] ^ (crc >> 8);

        return (Int32)crc;
    }

    /// <summary>Adds a single byte to a running CRC.</summary>
    public Int32 UpdateCrc(Int32 crc, Byte value)
    {
        return (Int32)_lookupTable[(crc ^ value) & 0xFF] ^ (Int32)((UInt32)crc >> 8);
    }

    /// <summary>Adds the whole array to a running CRC.</summary>
    public Int32 AccumulateCrc(Int32 crc, Byte[] data)
    {
        return AccumulateCrcRange(crc, data, 0, data.Length);
    }

    /// <summary>Adds a part of the array to a running CRC.</summary>
    public Int32 AccumulateCrcRange(Int32 crc, Byte[] data, Int32 offset, Int32 count)
    {
        while (count-- > 0)
            crc = (Int32)_lookupTable[(crc ^ data[offset++]) & 0xFF] ^ (Int32)((UInt32)crc >> 8);

        return crc;
    }

    /// <summary>Runs the register backwards for as many steps as the polynomial has bits.</summary>
    public Int32 ReflectCrc(Int32 crc)
    {
        UInt32 value = (UInt32)crc;
        UInt32 mask = _lookupTable[256];
        UInt32 polynomial = _lookupTable[257];
        // Highest set bit of the mask; a 0xFFFF mask gives 0x8000, so the loop runs sixteen times.
        UInt32 topBit = mask ^ (mask >> 1);

        for (UInt32 bit = topBit; bit != 0u; bit >>= 1)
        {
            if ((value & topBit) != 0u)
                value = ((value ^ polynomial) << 1) + 1u;
            else
                value <<= 1;
        }

        value ^= mask;
        return (Int32)value;
    }

    /// <summary>Gets the cached 256-entry lookup table for the polynomial, followed by the initial value and the polynomial.</summary>
    private static UInt32[] GetLookupTable(UInt32 polynomial)
    {
        WeakReference cachedReference;
        if (_lookupTables.TryGetValue(polynomial, out cachedReference))
        {
            UInt32[] cached = cachedReference.Target as UInt32[];
            if (cached != null)
                return cached;
        }

        UInt32[] lookupTable = new UInt32[258];

        for (UInt32 i = 0u; i <= 255u; i++)
        {
            UInt32 crc = i & 0xFFu;

            // Eight right shifts, XORing in the polynomial whenever a 1 bit falls out, give the
            // register change for one input byte.
            for (Int32 j = 0; j < 8; j++)
            {
                bool lsb1 = (crc & 1u) != 0u;
                crc >>= 1;

                if (lsb1)
                    crc ^= polynomial;
            }

            lookupTable[i] = crc;
        }

        lookupTable[257] = polynomial;

        // Copies the highest set bit into all lower bits, so 0xA001 becomes 0xFFFF.
        UInt32 mask = polynomial;
        mask |= mask >> 1;
        mask |= mask >> 2;
        mask |= mask >> 4;
        mask |= mask >> 8;
        mask |= mask >> 16;
        lookupTable[256] = mask;

        WeakReference reference = new WeakReference(lookupTable);
        Dictionary<UInt32, WeakReference> current = _lookupTables;

        // Compare-and-swap loop: the new dictionary holds this table plus every live entry and is
        // published only if no other thread replaced the dictionary meanwhile. Otherwise the loop
        // retries on the newer dictionary, returning its table if that already holds a live one.
        while (true)
        {
            WeakReference existingReference;
            if (current.TryGetValue(polynomial, out existingReference))
            {
                UInt32[] existing = existingReference.Target as UInt32[];
                if (existing != null)
                    return existing;
            }

            Dictionary<UInt32, WeakReference> updated = new Dictionary<UInt32, WeakReference>();
            updated.Add(polynomial, reference);

            foreach (KeyValuePair<UInt32, WeakReference> entry in current)
            {
                // Collected tables are pruned while copying.
                if (entry.Value.Target != null)
                    updated.Add(entry.Key, entry.Value);
            }

            Dictionary<UInt32, WeakReference> previous = Interlocked.CompareExchange(ref _lookupTables, updated, current);
            if (previous == current)
                return lookupTable;

            current = previous;
        }
    }
}
