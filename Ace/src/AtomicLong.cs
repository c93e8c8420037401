using System.Threading;

/// <summary>
/// A long read and replaced atomically, also on 32-bit runtimes.
/// </summary>
internal sealed class AtomicLong
{
    private long _value;

    public long Read()
    {
        return Interlocked.Read(ref _value);
    }

    public long Exchange(long value)
    {
        return Interlocked.Exchange(ref _value, value);
    }
}
