// Stand-in for the host SDK (access-control server), namespace SoftwareHouse.CrossFire.Common.ClientInterfaceLayer:
// the connection to the host server. Here the "server" lives in this process: an in-memory object store
// with queries, ObjectID assignment and container cascade, the journal, client callbacks (Created/Changing/
// Changed/Deleting/Deleted and "Notify" requests) delivered in order on one background thread.
// Not the real SDK: written from its callers in this repository.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using SoftwareHouse.CrossFire.Common.Objects;
using SoftwareHouse.CrossFire.Common.Shared;

namespace SoftwareHouse.CrossFire.Common.ClientInterfaceLayer
{
    /// <summary>The host's client interface engine; requests name it as their target service.</summary>
    public interface IClientInterfaceEngine
    {
    }

    public sealed class ClientServerConnection : IDisposable
    {
        private sealed class Callback
        {
            public Type ArgsType;
            public string[] ObjectTypeNames;
            public EventHandler Handler;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<string, SortedDictionary<int, Dictionary<string, object>>> _tables =
            new Dictionary<string, SortedDictionary<int, Dictionary<string, object>>>();
        private readonly Dictionary<string, int> _lastIds = new Dictionary<string, int>();
        private readonly List<Journaling3> _journal = new List<Journaling3>();
        private readonly List<Callback> _callbacks = new List<Callback>();
        private readonly BlockingCollection<Action> _deliveries = new BlockingCollection<Action>();
        private int _pending;

        private ClientServerConnection()
        {
            new Thread(() =>
            {
                foreach (var delivery in _deliveries.GetConsumingEnumerable())
                {
                    try
                    {
                        delivery();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine($"Host stand-in: a client callback threw {e}");
                    }
                    finally
                    {
                        Interlocked.Decrement(ref _pending);
                    }
                }
            }) { IsBackground = true, Name = "Host callbacks" }.Start();
        }

        public static ClientServerConnection Instance { get; } = new ClientServerConnection();

        /// <summary>Raised when the connection to the host server is lost while the heartbeat is on.</summary>
        public static event EventHandler LostServerCommunication;

        public bool HeartBeat { get; set; }

        /// <summary>What the journal holds, oldest first.</summary>
        public IReadOnlyList<Journaling3> Journal
        {
            get { lock (_lock) return _journal.ToList(); }
        }

        public bool ConnectToServer()
        {
            return true;
        }

        /// <summary>The host server went away: with the heartbeat on, the client is told.</summary>
        public void LoseServerCommunication()
        {
            if (HeartBeat)
            {
                LostServerCommunication?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Closes the connection; the client's callbacks go with it.</summary>
        public void Dispose()
        {
            lock (_lock)
            {
                HeartBeat = false;
                _callbacks.Clear();
            }
        }

        /// <summary>Blocks until the callbacks queued so far have been delivered (or the timeout passes).</summary>
        public bool WaitForCallbacks(int timeoutMs = 10000)
        {
            return SpinWait.SpinUntil(() => Volatile.Read(ref _pending) == 0, timeoutMs);
        }

        // ---- queries ----

        public DataServiceObject FindObject(Type type, int objectId)
        {
            lock (_lock)
            {
                var record = Table(type).TryGetValue(objectId, out var r) ? r : null;
                if (record == null)
                {
                    return null;
                }

                var dso = Materialize(type, record);
                dso.Initialize(true);
                return dso;
            }
        }

        public DataServiceObject FindObject(ObjectKey key)
        {
            return key == null ? null : FindObject(key.ClassType, (int)key.Values[0]);
        }

        /// <summary>Objects of a type matching "Column = ? AND Column = ?" (null or empty: all), one parameter a '?'.</summary>
        public DataServiceCollection FindCollection(Type type, string query, params object[] parameters)
        {
            var terms = ParseQuery(type, query, parameters ?? new object[0]);
            lock (_lock)
            {
                return new DataServiceCollection(Table(type).Values
                    .Where(record => terms.All(t => SameValue(record.TryGetValue(t.Key, out var v) ? v : null, t.Value)))
                    .Select(record => Materialize(type, record))
                    .ToList());
            }
        }

        public DataServiceCollection FindCollection(Type type, string query, object[] parameters, string[] properties, CollectionOptions options)
        {
            return FindCollection(type, query, parameters);
        }

        // ---- changes ----

        /// <summary>Writes the named properties of a stored object; Changing and Changed callbacks follow.</summary>
        public void UpdateObject(ObjectKey key, string[] propertyNames, object[] values)
        {
            lock (_lock)
            {
                var record = Table(key.ClassType).TryGetValue((int)key.Values[0], out var r) ? r : null;
                if (record == null)
                {
                    throw new DataServiceException($"No stored object {key}");
                }

                var columns = Columns(key.ClassType);
                var changes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (var i = 0; i < propertyNames.Length; i++)
                {
                    if (!columns.Contains(propertyNames[i]))
                    {
                        throw new DataServiceException($"Invalid column name '{propertyNames[i]}' for {key.ClassType.Name}");
                    }

                    changes[propertyNames[i]] = values[i];
                }

                Write(key.ClassType, record, changes);
            }
        }

        /// <summary>
        /// Saves an object: a new one gets its ObjectID (and GUID) and raises Created; a stored one has the properties
        /// set since it was read written (Changed, when a value differs); one marked for deletion is removed (Deleting, Delete(), Deleted).
        /// The objects in its Container are saved (or deleted) after it.
        /// </summary>
        public void PersistObject(IDataServiceObject obj, object transaction)
        {
            var dso = (DataServiceObject)obj;
            lock (_lock)
            {
                var type = dso.GetType();
                var table = Table(type);
                if (dso.MarkForDeletion)
                {
                    if (dso.State == ObjectState.New || !table.ContainsKey((int)dso["ObjectID"]))
                    {
                        return;
                    }

                    Raise(typeof(ObjectDeletingEventArgs), Copy(dso), new ObjectDeletingEventArgs());
                    dso.Delete();
                    table.Remove((int)dso["ObjectID"]);
                    Raise(typeof(ObjectDeletedEventArgs), Copy(dso), new ObjectDeletedEventArgs());
                }
                else
                {
                    dso.Validate();
                    if (dso.State == ObjectState.New)
                    {
                        var id = _lastIds[type.FullName] = (_lastIds.TryGetValue(type.FullName, out var last) ? last : 0) + 1;
                        dso["ObjectID"] = id;
                        if (type.GetProperty("GUID")?.PropertyType == typeof(Guid) && !(dso["GUID"] is Guid g && g != Guid.Empty))
                        {
                            dso["GUID"] = Guid.NewGuid();
                        }

                        table[id] = Normalize(dso.Properties);
                        dso.State = ObjectState.Persisted;
                        Raise(typeof(ObjectCreatedEventArgs), Copy(dso), new ObjectCreatedEventArgs());
                    }
                    else
                    {
                        if (!table.TryGetValue((int)dso["ObjectID"], out var record))
                        {
                            throw new DataServiceException($"No stored object {dso.ObjectKey}");
                        }

                        Write(type, record, dso.Properties.Where(p => dso.Modified.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value));
                    }
                }

                dso.Modified.Clear();
                foreach (var related in dso.Container.ToList())
                {
                    PersistObject(related, transaction);
                }

                dso.Container.Clear();
            }
        }

        // ---- requests and callbacks ----

        /// <summary>
        /// A request to a host service. "Notify" (object, args, ...) hands a copy of the object and the args to every
        /// callback registered for that args type and that object's type; returns whether any was registered.
        /// </summary>
        public object ServiceRequest(string serviceName, string method, params object[] args)
        {
            if (serviceName != typeof(IClientInterfaceEngine).FullName || method != "Notify")
            {
                throw new DataServiceException($"Unknown service request {serviceName}.{method}");
            }

            var sender = (DataServiceObject)args[0];
            var eventArgs = (EventArgs)args[1];
            lock (_lock)
            {
                return Raise(eventArgs.GetType(), Copy(sender), eventArgs);
            }
        }

        public void RegisterTypeClientCallback(Type argsType, string[] objectTypeNames, EventHandler handler)
        {
            lock (_lock)
            {
                _callbacks.Add(new Callback { ArgsType = argsType, ObjectTypeNames = objectTypeNames, Handler = handler });
            }
        }

        public void UnregisterClientCallback(Type argsType, EventHandler handler)
        {
            lock (_lock)
            {
                _callbacks.RemoveAll(c => c.ArgsType == argsType && c.Handler == handler);
            }
        }

        internal void AddJournalEntry(Journaling3 entry)
        {
            lock (_lock)
            {
                _journal.Add(entry);
            }
        }

        // ---- the store ----

        private bool Raise(Type argsType, DataServiceObject sender, EventArgs args)
        {
            var handlers = _callbacks
                .Where(c => c.ArgsType == argsType && c.ObjectTypeNames.Contains(sender.GetType().FullName))
                .Select(c => c.Handler)
                .ToList();
            foreach (var handler in handlers)
            {
                Interlocked.Increment(ref _pending);
                _deliveries.Add(() => handler(sender, args));
            }

            return handlers.Count > 0;
        }

        private void Write(Type type, Dictionary<string, object> record, IDictionary<string, object> values)
        {
            var changed = Normalize(values).Where(p => !Equals(record.TryGetValue(p.Key, out var old) ? old : null, p.Value)).ToList();
            if (changed.Count == 0)
            {
                return;
            }

            Raise(typeof(ObjectChangingEventArgs), Materialize(type, record), new ObjectChangingEventArgs());
            foreach (var p in changed)
            {
                record[p.Key] = p.Value;
            }

            Raise(typeof(ObjectChangedEventArgs), Materialize(type, record),
                new ObjectChangedEventArgs(changed.Select(p => new ChangedProperty(Columns(type).FirstOrDefault(c => string.Equals(c, p.Key, StringComparison.OrdinalIgnoreCase)) ?? p.Key)).ToArray()));
        }

        private SortedDictionary<int, Dictionary<string, object>> Table(Type type)
        {
            if (!_tables.TryGetValue(type.FullName, out var table))
            {
                _tables[type.FullName] = table = new SortedDictionary<int, Dictionary<string, object>>();
            }

            return table;
        }

        /// <summary>The columns of a type: its public properties and the names its PersistentProperty attributes give.</summary>
        private static HashSet<string> Columns(Type type)
        {
            var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "ObjectID" };
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length == 0)
                {
                    columns.Add(property.Name);
                }

                foreach (var attribute in property.GetCustomAttributes<PersistentPropertyAttribute>(true))
                {
                    columns.Add(attribute.Name);
                }
            }

            return columns;
        }

        private static List<KeyValuePair<string, object>> ParseQuery(Type type, string query, object[] parameters)
        {
            var terms = new List<KeyValuePair<string, object>>();
            if (string.IsNullOrWhiteSpace(query))
            {
                return terms;
            }

            var columns = Columns(type);
            var parts = Regex.Split(query.Trim(), @"\s+and\s+", RegexOptions.IgnoreCase);
            if (parts.Length != parameters.Length)
            {
                throw new ArgumentException($"Query '{query}' has {parts.Length} parameters, {parameters.Length} given");
            }

            for (var i = 0; i < parts.Length; i++)
            {
                var match = Regex.Match(parts[i], @"^\s*(\w+)\s*=\s*\?\s*$");
                if (!match.Success)
                {
                    throw new ArgumentException($"Unsupported query term '{parts[i]}'");
                }

                if (!columns.Contains(match.Groups[1].Value))
                {
                    throw new DataServiceException($"Invalid column name '{match.Groups[1].Value}' for {type.Name}");
                }

                terms.Add(new KeyValuePair<string, object>(match.Groups[1].Value, Normalize(parameters[i])));
            }

            return terms;
        }

        private static bool SameValue(object stored, object wanted)
        {
            if (stored is string s && wanted is string w)
            {
                return string.Equals(s, w, StringComparison.OrdinalIgnoreCase);
            }

            if (Equals(stored, wanted))
            {
                return true;
            }

            try
            {
                return stored is IConvertible && wanted is IConvertible &&
                       Equals(stored, Convert.ChangeType(wanted, stored.GetType(), CultureInfo.InvariantCulture));
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return false;
            }
        }

        /// <summary>The store keeps what a database column keeps: enum values as their numbers.</summary>
        private static object Normalize(object value) =>
            value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture) : value;

        private static Dictionary<string, object> Normalize(IDictionary<string, object> values) =>
            values.ToDictionary(p => p.Key, p => Normalize(p.Value), StringComparer.OrdinalIgnoreCase);

        private static DataServiceObject Materialize(Type type, Dictionary<string, object> record)
        {
            var dso = (DataServiceObject)Activator.CreateInstance(type, true);
            dso.Properties = new Dictionary<string, object>(record, StringComparer.OrdinalIgnoreCase);
            dso.Modified.Clear();
            dso.State = ObjectState.Persisted;
            return dso;
        }

        private static DataServiceObject Copy(DataServiceObject dso)
        {
            var copy = Materialize(dso.GetType(), dso.Properties);
            copy.State = dso.State;
            return copy;
        }
    }
}
