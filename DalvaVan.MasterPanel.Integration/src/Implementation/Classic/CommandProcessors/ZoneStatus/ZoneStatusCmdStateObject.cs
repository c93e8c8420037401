/*
 * Parses a zone-status:response into ZoneStatus entries, one per zone in the requested range. The
 * reply names its first zone once, at index 0, and carries per-zone values at indices 1 upwards.
 * The parser walks those indices and numbers the zones on from that first id. Both request range
 * limits are ClassicMasterPanelDevice.MaxZone.
 */
using System;
using System.Collections.Generic;
using Ace;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ZoneStatus
{
    public class ZoneStatus
    {
        public int ZoneId { get; set; }
        public int Status { get; set; }
        public bool AlarmReported { get; set; }
        public LatchedState LatchedState { get; set; }
        public ZoneState CurrentState { get; set; }
    }

    public class ZoneStatusCmdStateObject : StartEndWithItemsCommandStateObject<ZoneStatus>
    {
        private static readonly string ResponseMessage = "zone-status:response";
        private static class PropertyNames
        {
            public const String Zone = "zone";
            public const String Status = "status";
            public const String LatchedState = "latched-state";
            public const String AlarmReported = "alarm-reported";
            public const String CurrentState = "current-state";
        }

        public override bool SetFromMessage(IMessage response)
        {
            try
            {
                // Ensure is is for this class
                if (response.Info.Id != ResponseMessage)
                {
                    // An unexpected id returns false before RetrievedItems is replaced.
                    return false;
                }

                RetrievedItems = new List<ZoneStatus>();

                // The first zone id comes from index 0; later ids are counted up from it, not read
                // from the reply.
                int currentZoneId = GetProperty<int>(response, PropertyNames.Zone, 0);

                // The entry count comes from the requested Starting and Ending, not from the
                // reply. For example, Starting 5 and Ending 8 give indices 1 to 4, and if the zone
                // property reports 5, the entries get ZoneIds 5, 6, 7 and 8.
                for (int i = 1; i <= (Ending - Starting + 1); i++)
                {
                    Log.Info(String.Format("Processing zone-status:response for zone id {0}", currentZoneId));

                    try
                    {
                        RetrievedItems.Add(new ZoneStatus
                                               {
                                                   ZoneId = currentZoneId,
                                                   Status = GetProperty<int>(response, StatusMessage, i),
                                                   AlarmReported = GetProperty<bool>(response, PropertyNames.AlarmReported, i),
                                                   LatchedState = (LatchedState)GetProperty<int>(response, PropertyNames.LatchedState, i),
                                                   CurrentState = (ZoneState)GetProperty<int>(response, PropertyNames.CurrentState, i)
                                               });
                        currentZoneId++;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, String.Format("Exception thrown attempting to build ZoneStatus at index {0}", i));
                        // The id still advances after a failed entry, so the entries that follow
                        // keep their zone numbers and the failed zone is simply absent.
                        currentZoneId++;
                    }
                }

                // True even when some or all entries failed.
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception thrown attempting to retrieve properties from response message.");
                throw;
            }
        }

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
