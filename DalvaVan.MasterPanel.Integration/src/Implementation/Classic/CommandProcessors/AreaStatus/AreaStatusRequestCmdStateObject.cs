/*
 * Parses the panel's area-status reply into one AreaStatus per area in the requested Starting to
 * Ending range. The reply's area property is read once as the first area id. Each flag is then
 * read at positions 1 up to the range length, and area ids count up from the first. Status replies
 * and unexpected message ids are handled as in the area-record parser.
 */
using System;
using System.Collections.Generic;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.AreaStatus
{
    public class AreaStatusRequestCmdStateObject : StartEndWithItemsCommandStateObject<AreaStatus>
    {
        /// <summary>
        /// Wire names of the reply's properties; each flag name is read once per position.
        /// </summary>
        private static class PropertyNames
        {
            public const string AreaId = "area";
            public const string Alarms = "alarms";
            public const string ActiveZones = "active-zones";
            public const string InhibitedZones = "inhibited-zones";
            public const string ExitTimes = "exit-times";
            public const string EntryTimes = "entry-times";
            public const string LocalAlarms = "local-alarms";
            public const string ConsoleWarning = "console-warning";
            public const string Armed = "armed";
        }

        private const string ResponseMessage = "area-status:response";

        /// <summary>
        /// Set the state object properties from the response IMessage
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override bool SetFromMessage(IMessage response)
        {
            try
            {
                // A status reply only reports whether the panel acknowledged, and no items are
                // built.
                if (IsStatusMessage(response))
                {
                    var code = GetStatusMessageCode(response);
                    Log.Info($"Received Status response. Code is {code}");
                    return code == StatusMessageCode.ACK;
                }

                if (response.Info.Id != ResponseMessage)
                {
                    Log.Info("Received unexpected response message " + response.Info.Id + ".");
                    return false;
                }

                // Created before parsing, so an exception partway through leaves only the areas
                // read so far in the list.
                RetrievedItems = new List<AreaStatus>();
                var areaId = GetProperty<int>(response, PropertyNames.AreaId);
                // The item count comes from the requested range, not from the reply. Example:
                // Starting 3 and Ending 5 give i = 1, 2, 3 and, with area 3 in the reply, items
                // for areas 3, 4 and 5.
                for (var i = 1; i <= Ending - Starting + 1; i++)
                {
                    Log.Info($"Processing area-status:response for area id {areaId}");
                    RetrievedItems.Add(new AreaStatus
                    {
                        AreaId = areaId,
                        Alarms = GetProperty<bool>(response, PropertyNames.Alarms, i),
                        ActiveZones = GetProperty<bool>(response, PropertyNames.ActiveZones, i),
                        InhibitedZones = GetProperty<bool>(response, PropertyNames.InhibitedZones, i),
                        ExitTimes = GetProperty<bool>(response, PropertyNames.ExitTimes, i),
                        EntryTimes = GetProperty<bool>(response, PropertyNames.EntryTimes, i),
                        LocalAlarms = GetProperty<bool>(response, PropertyNames.LocalAlarms, i),
                        ConsoleWarning = GetProperty<bool>(response, PropertyNames.ConsoleWarning, i),
                        Armed = GetProperty<bool>(response, PropertyNames.Armed, i)
                    });
                    // Each following item takes the next consecutive area id.
                    areaId++;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Rethrown with throw; so the caller sees the original exception and stack.
                Log.Error(ex, "Exception thrown attempting to retrieve properties from response message.");
                throw;
            }
        }

        /// <summary>
        /// Max starting area index
        /// </summary>
        protected override int MaxStarting => ClassicMasterPanelDevice.MaxArea;

        /// <summary>
        /// Max ending area index
        /// </summary>
        protected override int MaxEnding => ClassicMasterPanelDevice.MaxArea;
    }
}
