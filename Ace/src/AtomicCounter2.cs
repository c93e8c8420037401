/*
 * Wraps a single long that every member reads or changes through Interlocked, so threads can share
 * one counter without a lock.
 */
using System.Threading;

internal sealed class AtomicCounter2
{
	private long _value;

	public AtomicCounter2(long value)
	{
		_value = value;
	}

	public AtomicCounter2()
	{
	}

	public long Read()
	{
		return Interlocked.Read(ref _value);
	}

	public void Set(long value)
	{
		Exchange(value);
	}

	public bool CompareExchange(long expected, long value)
	{
		return Interlocked.CompareExchange(ref _value, value, expected) == expected;
	}

	public long Exchange(long value)
	{
		return Interlocked.Exchange(ref _value, value);
	}

	public long GetAndIncrement()
	{
		return Interlocked.Increment(ref _value) - 1;
	}

	public long GetAndDecrement()
	{
		return Interlocked.Decrement(ref _value) + 1;
	}

	public long GetAndAdd(long delta)
	{
		// Interlocked.Add returns the new value, so subtracting delta recovers the old one: from
		// 5, GetAndAdd(3) stores 8 and returns 5. The increment and decrement variants undo their
		// ±1 the same way.
		return Interlocked.Add(ref _value, delta) - delta;
	}

	public long IncrementAndGet()
	{
		return Interlocked.Increment(ref _value);
	}

	public long DecrementAndGet()
	{
		return Interlocked.Decrement(ref _value);
	}

	public long AddAndGet(long delta)
	{
		return Interlocked.Add(ref _value, delta);
	}
}
