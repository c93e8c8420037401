/// <summary>
/// Boolean flag stored as a volatile int so that Interlocked calls can act on it. CompareAndSet
/// succeeds only when the current value equals before, and Exchange returns the previous value. A
/// default instance starts false.
/// </summary>
sealed class AtomicFlag
{
    private volatile int _mValue;

    public AtomicFlag(bool value)
    {
        this._mValue = value ? 1 : 0;
    }

    public AtomicFlag()
    { }

    public bool IsSet()
    {
        return (0 != this._mValue);
    }

    public void Set(bool value)
    {
        this._mValue = value ? 1 : 0;
    }

    public bool CompareAndSet(bool before, bool after)
    {
        int b = before ? 1 : 0, a = after ? 1 : 0;
        return (b == System.Threading.Interlocked.CompareExchange(ref _mValue, a, b));
    }

    public bool Exchange(bool value)
    {
        return (0 != System.Threading.Interlocked.Exchange(ref _mValue, value ? 1 : 0));
    }
}
