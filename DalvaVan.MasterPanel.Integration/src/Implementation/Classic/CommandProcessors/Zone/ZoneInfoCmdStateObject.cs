/*
 * Parses a zone:record reply into a ZoneInfo and stores it as the single entry of RetrievedItems.
 * SetFromMessage first answers status replies by their ACK code and rejects any other message id.
 * It then reads each zone property at index 0, using the zone type to choose between an alarm
 * group and a set of area flags. Numbered families such as area., text-word., event-flag., cs. and
 * internal. are read by suffix loops into lists or bool arrays. Both request range limits are
 * ClassicMasterPanelDevice.MaxZone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Zone
{
    public class ZoneInfoCmdStateObject : StartEndWithItemsCommandStateObject<ZoneInfo>
    {
        /// <summary>
        /// Message id a data reply must carry; any other non-status id makes SetFromMessage return
        /// false.
        /// </summary>
        private const String ResponseMessage = "zone:record";

        private static class PropertyNames
        {
            public const String Zone = "zone";
            public const String Type = "type";
            public const String AlarmGroup = "alarm-group";
            /// <summary>
            /// Base names get a numeric suffix appended, so this one yields area.1 to area.16.
            /// </summary>
            public const String AreaFlagBase = "area.";

            public const String TestType = "test-type";

            public const String WalkTestExcluded = "no-walk-test";
            public const String PrintUnseals = "print-unseals";

            /// <summary>
            /// Text words and text variables are paired by the same suffix, 1 to 4.
            /// </summary>
            public const String TextWordBase = "text-word.";
            public const String TextVarBase = "text-var.";

            public const String EventFlagBase = "event-flag.";
            public const String ProgrammableEvent = "prog-event";
            public const String CommsMessage = "comms-msg";

            public const String ReportToCSBase = "cs.";
            public const String AudioListenIn = "ali";
            public const String EngineeringResetForAlarms = "eng-reset-alarm";
            public const String EngineeringResetTamper = "eng-reset-tamper";
            public const String DisableInhibit = "no-inhibit";
            public const String VoiceMsg = "voice-msg";
            public const String Channel = "channel";
            public const String SoakTest = "soak-test";
            public const String Frequent = "frequent";

            public const String InternalFlagBase = "internal.";
            public const String DoubleKnock = "double-knock";
            public const String UserWalkTest = "user-walk-test";
            public const String AntiMask = "anti-mask";
            public const String PerimeterZone = "perimeter-zone";
            public const String Chime = "chime";
            public const String SwingerShutdown = "swinger-shutdown";
            public const String CrossZoning = "cross-zoning";
        }

        private static class PropertyConstants
        {
            /// <summary>
            /// Zone type codes that carry an alarm group instead of area assignments.
            /// </summary>
            public static readonly int[] AlarmGroupZoneTypes = new[] {6, 31, 34, 35};

            /// <summary>
            /// The suffix limits are inclusive upper bounds of the numbering loops; internal flags
            /// start at 2 rather than 1, as SetInternalFlags shows.
            /// </summary>
            public const int MaxAreaFlagSuffix = 16;
            public const int MaxEventFlagSuffix = 16;
            public const int MaxTextSuffix = 4;
            public const int MaxCSSuffix = 4;
            public const int MaxInternalSuffix = 7;
        }

        /// <summary>
        /// Returns true for an ACK status and for a zone:record reply, even one whose fields failed
        /// to parse. Returns false for other status codes and for unexpected ids. Each zone:record
        /// call replaces RetrievedItems, so only the latest record is kept.
        /// </summary>
        public override bool SetFromMessage(IMessage response)
        {
            try
            {
                // Return Ack or Nak if applicable
                if (IsStatusMessage(response))
                {
                    // NB : The following method returns True if the reported code is ACK.
                    StatusMessageCode code = GetStatusMessageCode(response);
                    // A status reply carries no zone data, so RetrievedItems is left as it was.
                    Log.Info(String.Format("Received Status response. Code is {0}", code));
                    return GetStatusMessageCode(response) == StatusMessageCode.ACK;
                }

                // A non-status reply other than zone:record is logged and reported as a failure
                // without touching RetrievedItems.
                if (response.Info.Id != ResponseMessage)
                {
                    Log.Info("Received unexpected response message " + response.Info.Id + ".");
                    return false;
                }

                // Just reset these so if the try block completes with no exceptions we'll be returning
                // a non-null (possibly empty) collection.
                RetrievedItems = new List<ZoneInfo>();

                // If any field read fails, this record is abandoned and logged, and RetrievedItems
                // stays empty, but the method still returns true.
                try
                {
                    ZoneInfo zoneInfo = new ZoneInfo();

                    // Every single-valued property below is read at index 0.
                    zoneInfo.ZoneId = GetProperty<int>(response, PropertyNames.Zone, 0);

                    // The id is logged before any other field is read, so a later failure can be
                    // traced to this zone.
                    Log.Info(string.Format("Processing zone:record for zone id {0}", zoneInfo.ZoneId));

                    // Type and Alarm group
                    zoneInfo.ZoneType = GetIntOrNullableProperty(
                        response, PropertyNames.Type, 0);
                    // With no type value, neither AlarmGroup nor AssignedAreas is read, and both
                    // stay null.
                    if (zoneInfo.ZoneType.HasValue)
                    {
                        // Example: type 31 is in AlarmGroupZoneTypes, so alarm-group is read; type
                        // 5 is not, so the area flags are read instead.
                        if (Array.Exists(PropertyConstants.AlarmGroupZoneTypes,
                                         type => type == zoneInfo.ZoneType.Value))
                        {
                            // Zones with an alarm group leave AssignedAreas null.
                            zoneInfo.AlarmGroup = GetProperty<int>(response, PropertyNames.AlarmGroup, 0);
                        }
                        else
                        {
                            // Other types leave AlarmGroup null and fill AssignedAreas from the
                            // area flags.
                            SetAssignedAreas(response, zoneInfo);
                        }
                    }

                    // Test type
                    zoneInfo.TestType = (ZoneTestType)GetProperty<int>(
                        response, PropertyNames.TestType, 0);

                    // Exclude from walk test flag
                    zoneInfo.WalkTestExcluded = GetProperty<bool>(
                        response, PropertyNames.WalkTestExcluded, 0);

                    // Print unseals flag
                    zoneInfo.PrintUnseals = GetProperty<bool>(
                        response, PropertyNames.PrintUnseals, 0);

                    // Text desc word and variable indexes
                    SetTextWordAndVarProperties(response, zoneInfo);

                    // Event flags
                    SetEventFlags(response, zoneInfo);

                    // Programmable event index
                    zoneInfo.ProgrammableEvent = GetProperty<int>(
                        response, PropertyNames.ProgrammableEvent, 0);

                    // Communications message type
                    zoneInfo.CommsMessage = GetProperty<int>(
                        response, PropertyNames.CommsMessage, 0);

                    // ReportToCS flags
                    SetReportToCSFlags(response, zoneInfo);

                    // Audio listen in
                    zoneInfo.AudioListenIn = GetProperty<bool>(
                        response, PropertyNames.AudioListenIn, 0);

                    // Engineering reset for alarms
                    zoneInfo.EngResetForAlarms = GetProperty<bool>(
                        response, PropertyNames.EngineeringResetForAlarms, 0);

                    // Engineering reset for tampers
                    zoneInfo.EngResetTamper = GetProperty<bool>(
                        response, PropertyNames.EngineeringResetTamper, 0);

                    // Cannot be inhibited
                    zoneInfo.DisableInhibit = GetProperty<bool>(
                        response, PropertyNames.DisableInhibit, 0);

                    // Voice message index
                    zoneInfo.VoiceMsg = GetProperty<int>(
                        response, PropertyNames.VoiceMsg, 0);

                    // Channel
                    zoneInfo.Channel = GetIntOrNullableProperty(
                        response, PropertyNames.Channel, 0);

                    // Soak test
                    zoneInfo.SoakTest = GetProperty<bool>(
                        response, PropertyNames.SoakTest, 0);

                    // Frequent alarms
                    zoneInfo.Frequent = GetProperty<bool>(
                        response, PropertyNames.Frequent, 0);

                    // Internal flags
                    SetInternalFlags(response, zoneInfo);

                    // Double knock
                    zoneInfo.DoubleKnock = GetProperty<bool>(
                        response, PropertyNames.DoubleKnock, 0);

                    // User walk test
                    zoneInfo.UserWalkTest = GetProperty<bool>(
                        response, PropertyNames.UserWalkTest, 0);

                    // Anti-mask
                    zoneInfo.AntiMask = GetProperty<bool>(
                        response, PropertyNames.AntiMask, 0);

                    // Perimeter zone
                    zoneInfo.PerimeterZone = GetProperty<bool>(
                        response, PropertyNames.PerimeterZone, 0);

                    // Chime
                    zoneInfo.Chime = GetProperty<bool>(
                        response, PropertyNames.Chime, 0);

                    // Swinger shutdown
                    zoneInfo.SwingerShutdown = GetProperty<bool>(
                        response, PropertyNames.SwingerShutdown, 0);

                    // Cross zoning
                    zoneInfo.CrossZoning = GetProperty<bool>(
                        response, PropertyNames.CrossZoning, 0);

                    // Reached only when every field above was read; a partly filled ZoneInfo is
                    // never added.
                    RetrievedItems.Add(zoneInfo);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Exception thrown attempting to get ZoneInfo");
                }

                // Also reached after the inner catch, so a failed parse still reports success with
                // an empty list.
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception thrown attempting to retrieve properties from response message.");
                // Errors outside the inner guard, such as reading response.Info, are logged and
                // rethrown to the caller.
                throw;
            }
        }

        #region Property retrieval helpers

        /// <summary>
        /// Collects the numbers of the area flags that are true, checking area.1 to area.16 in
        /// order. For example, if only area.2 and area.5 are true, AssignedAreas becomes [2, 5]. A
        /// fresh list is made on each call, so it is empty rather than null when no flag is set.
        /// </summary>
        private void SetAssignedAreas(IMessage response, ZoneInfo zoneInfo)
        {
            zoneInfo.AssignedAreas = new List<int>();

            for (int i = 1; i <= PropertyConstants.MaxAreaFlagSuffix; i++)
            {
                bool setAreaFlag = GetProperty<bool>(
                    response, String.Format("{0}{1}", PropertyNames.AreaFlagBase, i), 0);
                if (setAreaFlag)
                {
                    zoneInfo.AssignedAreas.Add(i);
                }
            }
        }

        /// <summary>
        /// Pairs text-word.N with text-var.N for N from 1 to 4 and keeps every pair, including
        /// pairs with null values. The array therefore always has four entries, and entry 0 holds
        /// suffix 1.
        /// </summary>
        private void SetTextWordAndVarProperties(IMessage response, ZoneInfo zoneInfo)
        {
            var list = new List<ZoneInfo.TextWordVar>();

            for (int i = 1; i <= PropertyConstants.MaxTextSuffix; i++)
            {
                int? textWord = GetIntOrNullableProperty(
                    response, String.Format("{0}{1}", PropertyNames.TextWordBase, i), 0);
                int? textVar = GetIntOrNullableProperty(
                    response, String.Format("{0}{1}", PropertyNames.TextVarBase, i), 0);

                list.Add(new ZoneInfo.TextWordVar
                             {
                                 TextWord = textWord,
                                 TextVar = textVar
                             });
            }

            zoneInfo.TextWordVars = list.ToArray();
        }

        /// <summary>
        /// Sixteen event flags, event-flag.1 to event-flag.16.
        /// </summary>
        private void SetEventFlags(IMessage response, ZoneInfo zoneInfo)
        {
            SetFlags(response, PropertyNames.EventFlagBase,
                     1, PropertyConstants.MaxEventFlagSuffix,
                     f => zoneInfo.EventFlags = f);
        }

        /// <summary>
        /// Four flags, cs.1 to cs.4.
        /// </summary>
        private void SetReportToCSFlags(IMessage response, ZoneInfo zoneInfo)
        {
            SetFlags(response, PropertyNames.ReportToCSBase,
                     1, PropertyConstants.MaxCSSuffix,
                     f => zoneInfo.ReportToCSFlags = f);
        }

        /// <summary>
        /// Numbering starts at 2, so internal.2 to internal.7 give six flags, with internal.2 at
        /// index 0.
        /// </summary>
        private void SetInternalFlags(IMessage response, ZoneInfo zoneInfo)
        {
            SetFlags(response, PropertyNames.InternalFlagBase,
                     2, PropertyConstants.MaxInternalSuffix,
                     f => zoneInfo.InternalFlags = f);
        }

        /// <summary>
        /// Reads a bool for each suffix from startSuffix to endSuffix inclusive, in order, and
        /// hands the array to setter; array index k holds suffix startSuffix + k. An exception on
        /// any suffix propagates, so setter is not called and the inner catch in SetFromMessage
        /// drops the whole record.
        /// </summary>
        private void SetFlags(IMessage response, String propNameBase, int startSuffix, int endSuffix, Action<bool[]> setter)
        {
            List<bool> flags = new List<bool>();

            for (int i = startSuffix; i <= endSuffix; ++i)
            {
                // Each flag is read at index 0 of its suffixed name.
                flags.Add(GetProperty<bool>(
                    response, String.Format("{0}{1}", propNameBase, i), 0));
            }

            setter(flags.ToArray());
        }
        #endregion Property retrieval helpers

        /// <summary>
        /// CanBuildRequest uses these to cap both bounds of a zone:request range at
        /// ClassicMasterPanelDevice.MaxZone.
        /// </summary>
        protected override int MaxStarting
        {
            get { return ClassicMasterPanelDevice.MaxZone; }
        }

        protected override int MaxEnding
        {
            get { return ClassicMasterPanelDevice.MaxZone; }
        }
    }
}
