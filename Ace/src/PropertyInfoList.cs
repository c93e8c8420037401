using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Ace;

/// <summary>
/// The property collection of a message that has no type: it holds no property.
/// </summary>
internal struct PropertyInfoList : IPropertyInfoCollection
{
    public IPropertyInfo this[string id]
    {
        get
        {
            throw new System.ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.GetText22(), id));
        }
    }

    public IEnumerator<IPropertyInfo> GetEnumerator()
    {
        yield break;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
