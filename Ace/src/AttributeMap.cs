/*
 * Collects named string attributes in a dictionary. The internal With methods each store one value
 * under a fixed key and return the same map, so calls can be chained. The public side offers
 * lookup by key and enumeration of the visible keys.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Ace;

internal sealed class AttributeMap : IAttributeCollection, IEnumerable<string>
{
	private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

	internal AttributeMap()
	{
	}

	public string this[string key]
	{
		get
		{
			string value;

			// A missing key yields null instead of the dictionary's KeyNotFoundException.
			if (!_values.TryGetValue(key, out value))
			{
				return null;
			}

			return value;
		}
	}

	public IEnumerator<string> GetEnumerator()
	{
		foreach (string key in _values.Keys)
		{
			// Keys whose first character is '$' stay in the map and can still be read through the
			// indexer, but they are left out of enumeration.
			if (key[0] == '$')
			{
				continue;
			}

			yield return key;
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	internal AttributeMap WithKey(string value)
	{
		return Put(StringTable.Get(868782875), value);
	}

	internal AttributeMap WithKind(string value)
	{
		return Put(StringTable.Get(868782864), value);
	}

	internal AttributeMap WithSource(string value)
	{
		return Put(StringTable.Get(868782909), value);
	}

	internal AttributeMap WithSubject(string value)
	{
		return Put(StringTable.Get(868782893), value);
	}

	internal AttributeMap WithTarget(string value)
	{
		return Put(StringTable.Get(868782942), value);
	}

	internal AttributeMap WithOwner(string value)
	{
		return Put(StringTable.Get(868782929), value);
	}

	internal AttributeMap WithScope(string value)
	{
		return Put(StringTable.Get(868782917), value);
	}

	internal AttributeMap WithTag(string value)
	{
		return Put(StringTable.Get(868782967), value);
	}

	internal AttributeMap WithLabel(string value)
	{
		return Put(StringTable.Get(868782956), value);
	}

	internal AttributeMap WithFlags(string value)
	{
		return Put(StringTable.Get(868783007), value);
	}

	internal AttributeMap WithData(string value)
	{
		return Put(StringTable.Get(868782992), value);
	}

	internal AttributeMap WithIndex(int value)
	{
		// Formatting with the invariant culture keeps the stored text independent of the thread's
		// current culture.
		return Put(StringTable.Get(868782980), value.ToString(CultureInfo.InvariantCulture));
	}

	private AttributeMap Put(string key, string value)
	{
		// Dictionary.Add throws ArgumentException if the key is already present, so each With
		// method can succeed only once per map.
		_values.Add(key, value);
		return this;
	}
}
