// Stand-in for the host SDK (access-control server), namespace SoftwareHouse.CrossFire.Common.DataServiceLayer:
// the stored object base with its property store, the collections a query returns, journal message formats.
// Not the real SDK: written from its callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SoftwareHouse.CrossFire.Common.Core;

namespace SoftwareHouse.CrossFire.Common.DataServiceLayer
{
    public enum ObjectState
    {
        /// <summary>Made with new, not stored yet.</summary>
        New,
        /// <summary>Read from or written to the store.</summary>
        Persisted,
        Detached
    }

    public interface IDataServiceObject
    {
        object this[string propertyName] { get; set; }

        ObjectKey ObjectKey { get; }
    }

    /// <summary>
    /// Base of every stored object: a property store read and written by name (case-insensitive, as the
    /// database's columns), a state, a key made of the "ObjectID" property, and a container of related
    /// objects that are saved (or deleted, when marked) with it. Saving writes the properties set since it was read.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DataServiceObject : IDataServiceObject, IDisposable
    {
        internal Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The properties set since the object was read or saved: what saving it writes.</summary>
        internal HashSet<string> Modified = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public DataServiceObject()
        {
            State = ObjectState.New;
            Container = new List<IDataServiceObject>();
        }

        public object this[string propertyName]
        {
            get { return Properties.TryGetValue(propertyName, out var value) ? value : null; }
            set
            {
                Properties[propertyName] = value;
                Modified.Add(propertyName);
            }
        }

        public ObjectState State { get; internal set; }

        public ObjectKey ObjectKey => new ObjectKey(GetType(), this["ObjectID"] is int id ? id : 0);

        public List<IDataServiceObject> Container { get; }

        public bool MarkForDeletion { get; set; }

        /// <summary>Called by the host before the object is saved.</summary>
        protected internal virtual void Validate()
        {
        }

        /// <summary>Called by the host when the object is read; loadContainer asks for its related objects.</summary>
        protected internal virtual void Initialize(bool loadContainer)
        {
        }

        /// <summary>Called by the host before the object is deleted; objects put in Container are saved with it.</summary>
        protected internal virtual void Delete()
        {
        }

        public void Dispose()
        {
            Container.Clear();
        }
    }

    public interface IDataServiceCollection : IEnumerable<DataServiceObject>, IDisposable
    {
        int Count { get; }

        int FullCollectionCount { get; }

        DataServiceObject this[int index] { get; }

        bool LoadContainerOnEnumeration { get; set; }
    }

    /// <summary>The objects a query found; each is initialised when first read, with its container when LoadContainerOnEnumeration.</summary>
    public class DataServiceCollection : IDataServiceCollection
    {
        private readonly List<DataServiceObject> _items;
        private readonly HashSet<int> _initialized = new HashSet<int>();

        internal DataServiceCollection(List<DataServiceObject> items)
        {
            _items = items;
        }

        public bool LoadContainerOnEnumeration { get; set; } = true;

        public int Count => _items.Count;

        public int FullCollectionCount => _items.Count;

        public DataServiceObject this[int index]
        {
            get
            {
                var item = _items[index];
                if (_initialized.Add(index))
                {
                    item.Initialize(LoadContainerOnEnumeration);
                }

                return item;
            }
        }

        public IEnumerator<DataServiceObject> GetEnumerator()
        {
            for (var i = 0; i < _items.Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            _items.Clear();
        }
    }

    [Flags]
    public enum CollectionOptions
    {
        None = 0
    }

    /// <summary>A failure reported by the host's data service (a bad query, a missing object).</summary>
    [Serializable]
    public class DataServiceException : Exception
    {
        public DataServiceException(string message) : base(message) { }
    }

    /// <summary>Describes one journal message: its id, the resource key of its format and its items' tags.</summary>
    public class MessageFormatBase
    {
        public virtual int MessageId => 0;

        public virtual string FormatKey => null;

        public virtual string DefaultFormatString => null;

        public virtual FormatTagData[] MessageItemTags => new FormatTagData[0];
    }

    public class FormatTagData
    {
        public FormatTagData(string tag)
        {
            Tag = tag;
        }

        public string Tag { get; }
    }
}
