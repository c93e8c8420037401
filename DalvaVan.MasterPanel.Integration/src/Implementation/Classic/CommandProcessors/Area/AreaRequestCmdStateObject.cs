/*
 * Parses the panel's reply to an area request into a single AreaInfo. A status reply gives success
 * only when it is an ACK. Any message id other than area:record is rejected with false. A record
 * yields one item built from its area, text-word, entry-time and exit-time properties.
 */
using System;
using System.Collections.Generic;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Area
{
    public class AreaRequestCmdStateObject : StartEndWithItemsCommandStateObject<AreaInfo>
    {
        /// <summary>
        /// Wire names of the record's properties, as looked up by GetProperty.
        /// </summary>
        private static class PropertyNames
        {
            public const string AreaId = "area";
            public const string Name = "text-word";
            public const string EntryTime = "entry-time";
            public const string ExitTime = "exit-time";
        }

        private const string ResponseMessage = "area:record";

        /// <summary>
        /// Max starting area index
        /// </summary>
        protected override int MaxStarting => ClassicMasterPanelDevice.MaxArea;

        /// <summary>
        /// Max ending area index
        /// </summary>
        protected override int MaxEnding => ClassicMasterPanelDevice.MaxArea;

        /// <summary>
        /// Set the state object properties from the response IMessage
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override bool SetFromMessage(IMessage response)
        {
            try
            {
                // A status reply carries no area, so true here only means the panel acknowledged,
                // and RetrievedItems is left as it was.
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

                // Read without a position index, unlike the area-status parser, because one record
                // describes one area.
                var areaId = GetProperty<int>(response, PropertyNames.AreaId);
                Log.Info($"Processing area:record for area id {areaId}");

                // Replaces the list rather than appending to it, so RetrievedItems holds only the
                // area of the latest record.
                RetrievedItems = new List<AreaInfo>
                {
                    new AreaInfo
                    {
                        // Name is read with GetIntOrNullableProperty, unlike the other fields,
                        // which use GetProperty.
                        AreaId = areaId,
                        Name = GetIntOrNullableProperty(response, PropertyNames.Name),
                        EntryTime = GetProperty<int>(response, PropertyNames.EntryTime),
                        ExitTime = GetProperty<int>(response, PropertyNames.ExitTime)
                    }
                };
                return true;
            }
            catch (Exception ex)
            {
                // Logged here, then rethrown with throw; so the caller still gets the original
                // exception and stack.
                Log.Error(ex, "Exception thrown attempting to retrieve properties from response message.");
                throw;
            }
        }
    }
}
