/*
 * Collects property name and value pairs for one object, under a key rebuilt from its type name
 * and first identifier value. Every constructor rebuilds the key the same way. The list can then
 * grow through Add or Merge, and the names and values are read back as parallel arrays.
 */
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers
{
    public class PropertyChanges
    {

        #region Constructors
        /// <summary>
        /// The key is rebuilt from TypeFullName and the first element of Values, which must be an
        /// object[] whose element 0 unboxes to int, else InvalidCastException; an empty array
        /// throws IndexOutOfRangeException. For Values {42, 7} the new key keeps only 42. This
        /// overload keeps the caller's list, so Add and Merge also change it.
        /// </summary>
        public PropertyChanges(ObjectKey objKey, List<Tuple<string, object>> changes)
        {
            this.ObjectKey = new ObjectKey(new ObjectIdentifier(((ObjectIdentifier)objKey).TypeFullName, (int)((object[])((ObjectIdentifier)objKey).Values)[0]));
            this.PropertiesChanged = changes;
        }

        public PropertyChanges(ObjectKey objKey, IEnumerable<Tuple<string, object>> changes)
        {
            this.ObjectKey = new ObjectKey(new ObjectIdentifier(((ObjectIdentifier)objKey).TypeFullName, (int)((object[])((ObjectIdentifier)objKey).Values)[0]));
            this.PropertiesChanged = changes.ToList();
        }

        public PropertyChanges(ObjectKey objKey, Tuple<string, object> change)
        {
            this.ObjectKey = new ObjectKey(new ObjectIdentifier(((ObjectIdentifier)objKey).TypeFullName, (int)((object[])((ObjectIdentifier)objKey).Values)[0]));
            this.PropertiesChanged = new Tuple<string, object>[] { change }.ToList();
        }

        public PropertyChanges(ObjectKey objKey)
        {
            this.ObjectKey = new ObjectKey(new ObjectIdentifier(((ObjectIdentifier)objKey).TypeFullName, (int)((object[])((ObjectIdentifier)objKey).Values)[0]));
            this.PropertiesChanged = new List<Tuple<string, object>>();
        }
        #endregion
        #region Properties
        public ObjectKey ObjectKey { get; private set; }

        public List<Tuple<string, object>> PropertiesChanged { get; private set; }

        /// <summary>
        /// Rebuilt on each read; index i here and in ValuesOfPropertiesChanged comes from the same
        /// pair, duplicates included.
        /// </summary>
        public string[] NamesOfPropertiesChanged => this.PropertiesChanged?.Select(pc => pc.Item1).ToArray();

        public object[] ValuesOfPropertiesChanged => this.PropertiesChanged?.Select(pc => pc.Item2).ToArray();

        #endregion

        public void Add(string key, object value)
        {
            this.PropertiesChanged.Add(new Tuple<string, object>(key, value));
        }


        /// <summary>
        /// Appends the other's pairs after this one's, keeping duplicates, and returns this same
        /// instance; keys are compared with ObjectKey's != operator.
        /// </summary>
        public PropertyChanges Merge(PropertyChanges propChanges)
        {
            if (this.ObjectKey != propChanges.ObjectKey)
            {
                throw new System.ArgumentException("ObjectKey mismatch");
            }

            this.PropertiesChanged.AddRange(propChanges.PropertiesChanged);

            return this;
        }

        public bool IsEmpty => !this.PropertiesChanged.Any();
    }
}
