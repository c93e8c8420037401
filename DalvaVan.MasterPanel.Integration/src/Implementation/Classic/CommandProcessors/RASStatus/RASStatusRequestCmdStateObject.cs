/*
 * Parses a ras-status:response into one RASStatus per RAS in the Starting to Ending range, with
 * MaxRAS as the limit for both ends. Unlike the RAS configuration parser, the same reply id is
 * expected whether one RAS or several are requested. A status reply returns true only for ACK, and
 * any other id is logged and returns false. The first RAS id is read once from the message and
 * counted up for each item. The flags are read at each item's 1-based index, and any exception is
 * logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors.Transaction;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.RASStatus
{
    public class RASStatusRequestCmdStateObject : StartEndWithItemsCommandStateObject<RASStatus>
    {
        #region PropertyNames
        private static class PropertyNames
        {
            public static readonly string RasId = "ras";
            public static readonly string Polled = "polled";
            public static readonly string Offline = "off-line";
            public static readonly string Tamper = "tamper";
            public static readonly string Inhibited = "inhibited";
            public static readonly string TamperInhibited = "tamper-inhibited";
        }
        #endregion

        /// <summary>
        /// This is the only data reply id accepted, for a single RAS and for a range alike.
        /// </summary>
        private static readonly string SingleAreaResponseMessage = "ras-status:response";
        /// <summary>
        /// Set the state object properties from the response IMessage
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override bool SetFromMessage(IMessage response)
        {
            try
            {
                // The status check comes first, and an ACK code alone means success.
                if (IsStatusMessage(response))
                {
                    var code = GetStatusMessageCode(response);
                    Log.Info($"Received Status response. Code is {code}");
                    return GetStatusMessageCode(response) == StatusMessageCode.ACK;
                }

                if (response.Info.Id != SingleAreaResponseMessage)
                {
                    Log.Info("Received unexpected response message " + response.Info.Id + ".");
                    return false;
                }

                // Each accepted response replaces the list, so earlier items do not carry over.
                RetrievedItems = new List<RASStatus>();
                // The first id is read without an index. For example, a first id of 7 with
                // Starting 7 and Ending 9 yields RAS 7, 8 and 9, read at indexes 1 to 3.
                var rasId = GetProperty<int>(response, PropertyNames.RasId);
                for (var i = 1; i <= (Ending - Starting + 1); i++)
                {
                    Log.Info($"Processing ras-status:response for ras id {rasId}");
                    RetrievedItems.Add(
                        new RASStatus
                        {
                            RasId = rasId,
                            Polled = GetProperty<bool>(response, PropertyNames.Polled, i),
                            Offline = GetProperty<bool>(response, PropertyNames.Offline, i),
                            Tamper = GetProperty<bool>(response, PropertyNames.Tamper, i),
                            Inhibited = GetProperty<bool>(response, PropertyNames.Inhibited, i),
                            TamperInhibited = GetProperty<bool>(response, PropertyNames.TamperInhibited, i)
                        });

                    // The id is advanced once per item so that it stays aligned with the index i.
                    rasId++;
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
        /// Max starting RAS index
        /// </summary>
        protected override int MaxStarting => ClassicMasterPanelDevice.MaxRAS;

        /// <summary>
        /// Max ending RAS index
        /// </summary>
        protected override int MaxEnding => ClassicMasterPanelDevice.MaxRAS;
    }
}
