/*
 * Maps integer keys to ulong values immutably. For each reader position it caches the boolean
 * result of evaluating an expression whose variables are resolved from that map.
 */
using System.Collections.Generic;
using System.Threading;
using Ace;

internal sealed class LookupTable2 {
	private readonly IDictionary<int, ulong> values;
	private IDictionary<int, bool> flags = new Dictionary<int, bool>();

	internal LookupTable2(IDictionary<int, ulong> source) {
		this.values = new Dictionary<int, ulong>(source);
	}

	internal ulong this[int key] {
		get {
			if (!values.ContainsKey(key))
				throw new InternalErrorException(12846595);
			return values[key];
		}
	}

	internal LookupTable2 WithValue(int key, ulong value) {
		if (this[key] == value)
			return this;
		// The copy starts with an empty flag cache, so a changed value never reuses results
		// computed with the old one.
		return new LookupTable2(values) { values = { [key] = value } };
	}

	internal bool ComputeFlag(ByteReader reader) {
		int position = reader.GetPosition();
		IDictionary<int, bool> current = flags;
		bool flag;
		if (current.TryGetValue(position, out flag))
			return flag;
		flag = ExpressionEvaluator.Evaluate(reader, ResolveValue) != 0;
		// The cache is copy-on-write with CompareExchange: the dictionary is never changed in
		// place, and a lost race retries on the newer dictionary so that no entry is dropped.
		for (; ; ) {
			IDictionary<int, bool> updated = new Dictionary<int, bool>(current);
			updated[position] = flag;
			IDictionary<int, bool> previous = Interlocked.CompareExchange(ref flags, updated, current);
			if (current == previous)
				return flag;
			current = previous;
		}
	}

	private decimal ResolveValue(ColumnType type, ByteReader reader) {
		if (type != ColumnType.Variable)
			throw new InternalErrorException(12846596);
		int key = reader.ReadSubReader().ReadLength(false);
		return this[key];
	}
}
