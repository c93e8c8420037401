/*
 * Typed get and set helpers over the indexer inherited from DataServiceObject, so derived data
 * objects can read and write named properties as int, nullable int, string, bool, DateTime or
 * Guid. Each getter reads this[propName] and returns the given default when the stored value is
 * null; each setter writes the value under that name.
 */
using System.Runtime.Serialization;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects
{
    [DataContract]
    public class BaseObject : DataServiceObject
    {
        protected int GetIntPropertyVal(string propName, int defaultVal)
        {
            var val = this[propName];
            // A non-null value that is not a boxed int makes this cast throw InvalidCastException
            // instead of returning the default.
            return val != null ? (int)val : defaultVal;
        }

        protected void SetIntPropertyVal(string propName, int val)
        {
            this[propName] = val;
        }

        protected int? GetNullableIntPropertyVal(string propName, int? defaultVal)
        {
            var val = this[propName];
            return val != null ? (int?)val : defaultVal;
        }

        protected void SetNullableIntPropertyVal(string propName, int? val)
        {
            this[propName] = val;
        }

        protected string GetStrPropertyVal(string propName, string defaultStr = null)
        {
            var val = this[propName];
            // With no stored value and no default given, this returns string.Empty, never null.
            return val != null ? (string)val : defaultStr ?? string.Empty;
        }

        protected void SetStrPropertyVal(string propName, string val)
        {
            this[propName] = val;
        }

        protected bool GetBoolPropertyVal(string propName, bool defaultVal = false)
        {
            var val = (bool?)this[propName];
            return val != null ? val.Value : defaultVal;
        }

        protected void SetBoolPropertyVal(string propName, bool val)
        {
            this[propName] = val;
        }

        protected System.DateTime GetDateTimePropertyVal(string propName, System.DateTime defaultVal)
        {
            var val = (System.DateTime?)this[propName];
            // Reads return the stored value converted by ToLocalTime, while the setter stores the
            // value as given.
            return val != null ? val.Value.ToLocalTime() : defaultVal;
        }

        protected void SetDateTimePropertyVal(string propName, System.DateTime val)
        {
            this[propName] = val;
        }

        protected System.Guid GetGuidPropertyVal(string propName, System.Guid defaultVal)
        {
            var val = (System.Guid?)this[propName];
            return val != null ? val.Value : defaultVal;
        }

        protected void SetGuidPropertyVal(string propName, System.Guid val)
        {
            this[propName] = val;
        }
    }
}
