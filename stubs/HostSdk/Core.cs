// Stand-in for the host SDK (access-control server), namespace SoftwareHouse.CrossFire.Common.Core:
// object keys, change notifications, the server component base and the error logger.
// Not the real SDK: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace SoftwareHouse.CrossFire.Common.Core
{
    /// <summary>Identifies a stored object by class and primary key values; value equality.</summary>
    [Serializable]
    public class ObjectKey : IEquatable<ObjectKey>
    {
        public ObjectKey(Type classType, int objectId)
        {
            ClassType = classType;
            Values = new object[] { objectId };
        }

        public ObjectKey(ObjectIdentifier identifier)
        {
            ClassType = ResolveType(identifier.TypeFullName);
            Values = (object[])identifier.Values.Clone();
        }

        public Type ClassType { get; }

        public object[] Values { get; }

        public static explicit operator ObjectIdentifier(ObjectKey key) =>
            key == null ? null : new ObjectIdentifier(key.ClassType.FullName, key.Values);

        public bool Equals(ObjectKey other) =>
            !ReferenceEquals(other, null) && ClassType == other.ClassType && Values.SequenceEqual(other.Values);

        public override bool Equals(object obj) => Equals(obj as ObjectKey);

        public override int GetHashCode() =>
            Values.Aggregate(ClassType?.GetHashCode() ?? 0, (h, v) => h * 31 + (v?.GetHashCode() ?? 0));

        public static bool operator ==(ObjectKey a, ObjectKey b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        public static bool operator !=(ObjectKey a, ObjectKey b) => !(a == b);

        public override string ToString() => $"{ClassType?.FullName}({string.Join(",", Values)})";

        internal static Type ResolveType(string fullName) =>
            Type.GetType(fullName) ?? AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null)
            ?? throw new ArgumentException($"Unknown type {fullName}");
    }

    /// <summary>The serialisable form of an <see cref="ObjectKey"/>: type name and key values.</summary>
    [Serializable]
    public class ObjectIdentifier : IEquatable<ObjectIdentifier>
    {
        public ObjectIdentifier(string typeFullName, int objectId) : this(typeFullName, new object[] { objectId }) { }

        internal ObjectIdentifier(string typeFullName, object[] values)
        {
            TypeFullName = typeFullName;
            Values = (object[])values.Clone();
        }

        public string TypeFullName { get; }

        public object[] Values { get; }

        public bool Equals(ObjectIdentifier other) =>
            other != null && TypeFullName == other.TypeFullName && Values.SequenceEqual(other.Values);

        public override bool Equals(object obj) => Equals(obj as ObjectIdentifier);

        public override int GetHashCode() => (TypeFullName ?? "").GetHashCode() ^ Values.Length;
    }

    /// <summary>Marks a hardware object class.</summary>
    public interface IHardwareObject
    {
    }

    /// <summary>Sent with the Changed callback: which properties the update changed.</summary>
    public class ObjectChangedEventArgs : EventArgs
    {
        public ObjectChangedEventArgs(ChangedProperty[] changedProperties)
        {
            ChangedProperties = changedProperties;
        }

        public ChangedProperty[] ChangedProperties { get; }
    }

    public class ChangedProperty
    {
        public ChangedProperty(string property)
        {
            Property = property;
        }

        public string Property { get; }
    }

    public class ObjectCreatedEventArgs : EventArgs
    {
    }

    public class ObjectChangingEventArgs : EventArgs
    {
    }

    public class ObjectDeletingEventArgs : EventArgs
    {
    }

    public class ObjectDeletedEventArgs : EventArgs
    {
    }

    /// <summary>Notification args that can be handed to a web service client.</summary>
    public interface IWSNotification
    {
        WSNotification ExtractWSNotification(INotifier sender, CultureInfo culture);
    }

    public interface INotifier
    {
        object OptimizedObject { get; }
    }

    [Serializable]
    public class WSNotification
    {
        public WSNotification(object notifyingObject, string notificationType)
        {
            NotifyingObject = notifyingObject;
            NotificationType = notificationType;
        }

        public object NotifyingObject { get; }

        public string NotificationType { get; }
    }

    /// <summary>Writes entries to the host's error log (here: standard error).</summary>
    public class ErrorLogger
    {
        private readonly string _source;

        public ErrorLogger(string source)
        {
            _source = source;
        }

        public void WriteLogEntry(string message, EventLogEntryType type = EventLogEntryType.Information)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{_source}] {type}: {message}");
        }
    }

    /// <summary>Base of a component the host's server framework starts, polls and shuts down.</summary>
    public abstract class ServerComponent
    {
        public virtual string WindowsSerivceName => GetType().FullName;

        public virtual bool RunAsWindowsSerivce => false;

        public abstract void Connect();

        public abstract void Shutdown();

        public virtual bool Heartbeat() => true;
    }

    [Flags]
    public enum NoAuditDetailAttributeOptions
    {
        None = 0,
        Add = 1,
        Edit = 2,
        View = 4,
        Both = Add | Edit,
        NoAuditDetailQuickEdit = 8,
        NoAuditDetailEdit = 16,
        NoAudit = 32,
        DatabaseUpdate = 64,
        PropertyChangeDetail = 128
    }

    /// <summary>Declarative: which audit details the host leaves out for a property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NoAuditDetailAttribute : Attribute
    {
        public NoAuditDetailAttribute() : this(NoAuditDetailAttributeOptions.NoAudit) { }

        public NoAuditDetailAttribute(NoAuditDetailAttributeOptions options)
        {
            Options = options;
        }

        public NoAuditDetailAttributeOptions Options { get; }
    }
}
