/*
 * Turns an output:record response into OutputInfo items for the requested range of outputs, with
 * MaxOutput as the limit for both ends. A status reply ends the exchange early and returns true
 * only for ACK. Any other unexpected id is logged and returns false. The first output id comes
 * from the message and is incremented per item, while each field is read at the 1-based index of
 * its item. Any exception is logged and rethrown, so a single bad field fails the whole response.
 */
using System;
using System.Collections.Generic;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors.Transaction;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Output
{
    public class OutputRequestCmdStateObject : StartEndWithItemsCommandStateObject<OutputInfo>
    {
        #region PropertyNames
        private static class PropertyNames
        {
            public static readonly string OutputId = "output";
            public static readonly string EventFlag = "event-flag";
            public static readonly string TimeZone = "timezone";
            public static readonly string Invert = "invert";
            public static readonly string Inactive = "inactive";
        }
        #endregion

        private static readonly string ResponseMessage = "output:record";
        /// <summary>
        /// Set the state object properties from the response IMessage
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override bool SetFromMessage(IMessage response)
        {
            try
            {
                // A status reply is judged by its code alone: ACK gives true, and any other code
                // gives false.
                if (IsStatusMessage(response))
                {
                    var code = GetStatusMessageCode(response);
                    Log.Info($"Received Status response. Code is {code}");
                    return GetStatusMessageCode(response) == StatusMessageCode.ACK;
                }

                if (response.Info.Id != ResponseMessage)
                {
                    Log.Info("Received unexpected response message " + response.Info.Id + ".");
                    return false;
                }

                // The list is replaced on each accepted record, so only the items from the latest
                // response remain.
                RetrievedItems = new List<OutputInfo>();
                // The first id is read without an index, unlike the per-item fields. For example,
                // a first id of 5 over a range of 3 yields ids 5, 6 and 7.
                int outputId = GetProperty<int>(response, PropertyNames.OutputId);
                for (var i = 1; i <= (Ending - Starting + 1); i++)
                {
                    Log.Info($"Processing output:record for output id {outputId}");
                    RetrievedItems.Add(
                        new OutputInfo
                        {
                            OutputId = outputId,
                            EventFlag = GetIntOrNullableProperty(response, PropertyNames.EventFlag, i),
                            TimeZone = GetProperty<int>(response, PropertyNames.TimeZone, i),
                            Invert = GetProperty<bool>(response, PropertyNames.Invert, i),
                            InactiveDuringTZ = GetProperty<bool>(response, PropertyNames.Inactive, i)
                        });
                    outputId++;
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
        /// Max starting output index
        /// </summary>
        protected override int MaxStarting => ClassicMasterPanelDevice.MaxOutput;

        /// <summary>
        /// Max ending output index
        /// </summary>
        protected override int MaxEnding => ClassicMasterPanelDevice.MaxOutput;
    }
}
