/*
 * Writes one MasterClassic text entry through Journaling3 and turns a failed send into a thrown
 * exception, so the failure reaches the caller.
 */
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using SoftwareHouse.CrossFire.Common.Objects;
using System;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers
{
    public static class JournalWriter
    {
        public static void Write(DataServiceObject dso, DateTime msgDateTime, string tag, string name, string message)
        {
            // A new Journaling3 is created per call; no state is shared between writes.
            Journaling3 journalling = new Journaling3(typeof(MasterClassicJournalLogType));
            // ToUniversalTime leaves a Utc-kind value unchanged, so DateTime.UtcNow passes
            // through. A Local value at UTC+2 would be shifted back two hours, while
            // MessageDateTime keeps the value as given.
            journalling.MessageUTC = msgDateTime.ToUniversalTime();
            journalling.MessageDateTime = msgDateTime;
            journalling.PrimaryObject = dso;
            journalling.PrimaryObjectKey = dso?.ObjectKey;
            journalling.PrimaryObjectName = string.IsNullOrEmpty(name) ? "" : name;
            journalling.PersistOption = SoftwareHouse.CrossFire.Common.ObjectDefinitions.JournalLogProcessControlEnum.JournalLogPersistOptionNone;
            journalling.NoForward = true;
            journalling.AddMessageItem(MasterClassicJournalFormatBase.TAG_TextMessage, message);
            journalling.SetMessageCode(MasterClassicJournalFormatBase.TAG_MessageCode, message, 2);
            var result = journalling.Send();
            if (result.Exception != null)
            {
                throw result.Exception;
            }
            else if (result.Fault != null)
            {
                throw new Exception(result.Fault.Message);
            }

        }
    }
}
