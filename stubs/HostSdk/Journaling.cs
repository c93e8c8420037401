// Stand-in for the host SDK (access-control server): the journal (SoftwareHouse.CrossFire.Common.Objects.Journaling3),
// journal log types (Common.Shared), the object definitions (Common.ObjectDefinitions) and the host's own stored
// classes the project queries (ActionItem, HardwareFolder). Sent journal entries are kept by the connection's
// in-memory server and can be read back from ClientServerConnection.Instance.Journal.
// Not the real SDK: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Data;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using SoftwareHouse.CrossFire.Common.ObjectDefinitions;
using SoftwareHouse.CrossFire.Common.Shared;

namespace SoftwareHouse.CrossFire.Common.ObjectDefinitions
{
    public interface IObject
    {
        int ObjectID { get; }
    }

    public enum JournalLogProcessControlEnum
    {
        JournalLogPersistOptionNone
    }

    public static class PlatformValues
    {
        /// <summary>The earliest date the platform stores.</summary>
        public static readonly DateTime MinDate = new DateTime(1900, 1, 1);
    }
}

namespace SoftwareHouse.CrossFire.Common.Shared
{
    /// <summary>A kind of journal message: its message formats and the resources holding their texts.</summary>
    public abstract class JournalLogTypeBase
    {
        public abstract Type FormatBaseType { get; }

        public abstract string Name { get; }

        public abstract string ResourceName { get; }
    }
}

namespace SoftwareHouse.CrossFire.Common.Objects
{
    /// <summary>One journal message: built by a client, then sent to the host's journal.</summary>
    public class Journaling3
    {
        private readonly Dictionary<string, object> _messageItems = new Dictionary<string, object>();

        public Journaling3(Type journalLogType)
        {
            JournalLogType = journalLogType;
        }

        public Type JournalLogType { get; }

        public DateTime MessageUTC { get; set; }

        public DateTime MessageDateTime { get; set; }

        public object PrimaryObject { get; set; }

        public ObjectKey PrimaryObjectKey { get; set; }

        public string PrimaryObjectName { get; set; }

        public JournalLogProcessControlEnum PersistOption { get; set; }

        public bool NoForward { get; set; }

        public string MessageCode { get; private set; }

        public string MessageText { get; private set; }

        public int MessageId { get; private set; }

        public IReadOnlyDictionary<string, object> MessageItems => _messageItems;

        public void AddMessageItem(string tag, object value)
        {
            _messageItems[tag] = value;
        }

        public void SetMessageCode(string messageCode, string messageText, int messageId)
        {
            MessageCode = messageCode;
            MessageText = messageText;
            MessageId = messageId;
        }

        /// <summary>Hands the message to the host's journal; a message without a code is refused.</summary>
        public JournalResult Send()
        {
            if (MessageCode == null || !typeof(JournalLogTypeBase).IsAssignableFrom(JournalLogType))
            {
                return new JournalResult(null, new JournalFault("The journal message has no message code or log type"));
            }

            ClientServerConnection.Instance.AddJournalEntry(this);
            return new JournalResult(null, null);
        }

        public override string ToString() =>
            $"{MessageUTC:yyyy-MM-dd HH:mm:ss}Z {PrimaryObjectName} [{PrimaryObjectKey}] {MessageText}";
    }

    public class JournalResult
    {
        public JournalResult(Exception exception, JournalFault fault)
        {
            Exception = exception;
            Fault = fault;
        }

        public Exception Exception { get; }

        public JournalFault Fault { get; }
    }

    public class JournalFault
    {
        public JournalFault(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    /// <summary>The host's stored action items, found by the object (SourceID, SourceType) they act on.</summary>
    public class ActionItem : DataServiceObject
    {
        [PersistentProperty("SourceID", DbType.Int32)]
        public int SourceID
        {
            get { return this["SourceID"] as int? ?? 0; }
            set { this["SourceID"] = value; }
        }

        [PersistentProperty("SourceType", DbType.String)]
        public string SourceType
        {
            get { return this["SourceType"] as string; }
            set { this["SourceType"] = value; }
        }
    }

    /// <summary>The host's hardware folders.</summary>
    public class HardwareFolder : DataServiceObject
    {
    }
}

namespace SoftwareHouse.NextGen.Common.SecurityObjects
{
    /// <summary>The host's hardware folders, as the security objects name them.</summary>
    public class HardwareFolder : DataServiceObject
    {
    }
}

namespace SoftwareHouse.CrossFire.Common.Interfaces
{
    /// <summary>An action the host runs on a target object (TargetType, TargetId) by calling Execute().</summary>
    public interface IServerAction
    {
        string TargetType { get; set; }

        int TargetId { get; set; }

        string ConfigurationType { get; set; }

        void Execute();
    }
}
