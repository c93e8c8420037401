/*
 * Holds a boolean as 0 or 1 in a volatile int so that Interlocked can swap it atomically.
 * CompareAndSet reports whether the stored value matched expected and was replaced, and Exchange
 * returns the previous value.
 */
using System.Threading;

internal sealed class AtomicFlag {
    private volatile int value;

    public AtomicFlag(bool value) {
        this.value = value ? 1 : 0;
    }

    public AtomicFlag() {
    }

    public bool IsSet() {
        return this.value != 0;
    }

    public void SetValue(bool value) {
        this.value = value ? 1 : 0;
    }

    public bool CompareAndSet(bool expected, bool update) {
        int expectedValue = expected ? 1 : 0;
        int updateValue = update ? 1 : 0;
        return Interlocked.CompareExchange(ref this.value, updateValue, expectedValue) == expectedValue;
    }

    public bool Exchange(bool value) {
        return Interlocked.Exchange(ref this.value, value ? 1 : 0) != 0;
    }
}
