/*
 * Parses an output-status:response into one OutputStatus per output in the Starting to Ending
 * range, with MaxOutput as the limit for both ends. A status reply returns true only for ACK, and
 * any other unexpected id is logged and returns false. The first output id is read once from the
 * message and counted up for each item. The active and inverted flags are read at the 1-based
 * index of each item. Any exception is logged and rethrown, so a single bad flag fails the whole
 * response.
 */
using System;
using System.Collections.Generic;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors.Transaction;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.OutputStatus
{
    public class OutputStatusRequestCmdStateObject : StartEndWithItemsCommandStateObject<OutputStatus>
    {
        #region PropertyNames
        private static class PropertyNames
        {
            public static readonly string OutputId = "output";
            public static readonly string Active = "active";
            public static readonly string Inverted = "inverted";
        }
        #endregion

        private static readonly string ResponseMessage = "output-status:response";
        /// <summary>
        /// Set the state object properties from the response IMessage
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override bool SetFromMessage(IMessage response)
        {
            try
            {
                // The status check comes before the id check, and an ACK code alone decides
                // success.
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

                // Each accepted response replaces the list rather than adding to it.
                RetrievedItems = new List<OutputStatus>();
                var outputId = GetProperty<int>(response, PropertyNames.OutputId);
                // The loop runs Ending - Starting + 1 times. For example, Starting 2 and Ending 4
                // with a first output id of 2 give outputs 2, 3 and 4, read at indexes 1, 2 and 3.
                for (var i = 1; i <= (Ending - Starting + 1); i++)
                {
                    Log.Info($"Processing output-status:response for output id {outputId}");
                    RetrievedItems.Add(
                        new OutputStatus
                        {
                            OutputId = outputId,
                            Active = GetProperty<bool>(response, PropertyNames.Active, i),
                            Inverted = GetProperty<bool>(response, PropertyNames.Inverted, i)
                        });
                    // The id advances in step with i, so id and index stay aligned.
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
