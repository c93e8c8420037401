using System.Threading;

/// <summary>
/// Reference held in a volatile field so that Interlocked calls can act on it. CompareAndSet
/// succeeds only when the current reference is the expected one; Exchange returns the previous one.
/// </summary>
internal sealed class AtomicSlot<T> where T : class
{
    private volatile T _value;

    public T Get()
    {
        return _value;
    }

    public void Set(T value)
    {
        _value = value;
    }

    public bool CompareAndSet(T expected, T value)
    {
        return ReferenceEquals(Interlocked.CompareExchange(ref _value, value, expected), expected);
    }

    /// <summary>
    /// Like CompareAndSet, but also succeeds when the slot already holds the new value.
    /// </summary>
    public bool TryUpdate(T expected, T value)
    {
        T previous = Interlocked.CompareExchange(ref _value, value, expected);
        return ReferenceEquals(previous, expected) || ReferenceEquals(previous, value);
    }

    public T Exchange(T value)
    {
        return Interlocked.Exchange(ref _value, value);
    }
}
