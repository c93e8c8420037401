/*
 * Parses an extra-zone-status:response into one ExtraZoneStatusInfo per zone in the requested
 * Starting to Ending range, with ClassicMasterPanelDevice.MaxZone as the limit for both ends. The
 * first zone id is read once from the message, and each later item takes the next id. The flags of
 * each item are read at its 1-based item index. A message with any other id returns false. An
 * error outside the per-item loop is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors.Transaction;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ExtraZoneStatus
{
    public class ExtraZoneStatusCmdStateObject : StartEndWithItemsCommandStateObject<ExtraZoneStatusInfo>
    {
        private static class PropertyNames
        {
            public static readonly string Zone = "zone";
            public static readonly string Disabled = "disabled";
            public static readonly string Inhibited = "inhibited";
            public static readonly string SoakTest = "soak-test";
            public static readonly string Changed = "changed";
            public static readonly string AntiMask = "antimask-active";
        }

        private static readonly string ResponseMessage = "extra-zone-status:response";

        /// <summary>
        /// Set the state object properties from the response IMessage
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override bool SetFromMessage(IMessage response)
        {
            try
            {
                if (response.Info.Id != ResponseMessage)
                {
                    return false;
                }

                // Each accepted response replaces the list, so items from an earlier response are
                // dropped.
                RetrievedItems = new List<ExtraZoneStatusInfo>();
                // Only the zone property is read at index 0; it gives the id of the first item and
                // is not read again per item.
                int zoneId = GetProperty<int>(response, PropertyNames.Zone, 0);
                // The item count is Ending - Starting + 1; for example, Starting 10 and Ending 12
                // give i = 1, 2 and 3.
                for (int i = 1; i <= Ending - Starting + 1; i++)
                {
                    Log.Info($"Processing extra-zone-status:response for zone id {zoneId}");
                    // A failed item is logged and skipped, but zoneId still advances so that later
                    // items keep their ids. With a first zone of 10, if i = 2 throws, the list
                    // holds zones 10 and 12.
                    try
                    {
                        RetrievedItems.Add(
                            new ExtraZoneStatusInfo
                            {
                                ZoneId = zoneId,
                                Disabled = GetProperty<bool>(response, PropertyNames.Disabled, i),
                                Inhibited = GetProperty<bool>(response, PropertyNames.Inhibited, i),
                                SoakTest = GetProperty<bool>(response, PropertyNames.SoakTest, i),
                                Changed = GetProperty<bool>(response, PropertyNames.Changed, i),
                                AntiMask = GetProperty<bool>(response, PropertyNames.AntiMask, i)
                            });

                        zoneId++;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Exception thrown attempting to get ZoneInfo at index {i}");
                        zoneId++;
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception thrown attempting to retrieve properties from response message.");
                throw;
            }
        }

        /// <summary>
        /// Max starting zone index
        /// </summary>
        protected override int MaxStarting => ClassicMasterPanelDevice.MaxZone;

        /// <summary>
        /// Max ending zone index
        /// </summary>
        protected override int MaxEnding => ClassicMasterPanelDevice.MaxZone;
    }
}
