/*
 * Interprets replies to a DGP request. The range is held in Starting and Ending from the
 * StartEndWithItemsCommandStateObject base, each capped at ClassicMasterPanelDevice.MaxDGP.
 * SetFromMessage picks the decoder by range: a single DGP goes through SetSingleDGP, which expects
 * dgp:record and fills RetrievedItems with one DGPInfo, and a wider range goes through
 * SetMultipleDGP, which expects array:response. In both paths a status message ends the exchange
 * and succeeds only on ACK, and a message with any other id returns false.
 */
using System;
using System.Collections.Generic;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DGP
{
    public class DGPRequestCmdStateObject : StartEndWithItemsCommandStateObject<DGPInfo>
    {
        #region PublicFields
        #endregion

        #region Constructors
        #endregion

        #region Private/Protected Properties
        protected override int MaxStarting => ClassicMasterPanelDevice.MaxDGP;
        protected override int MaxEnding => ClassicMasterPanelDevice.MaxDGP;
        #endregion

        #region Private/Protected Fields
        private static readonly string MultiResponseMessage = "array:response";
        private static readonly string SingleResponseMessage = "dgp:record";
        #endregion

        #region Constants, Readonly
        private static class PropertyNames
        {
            public const string DgpId = "dgp";
            public const string DgpType = "type";
            public const string Poll = "poll";
            public const string AcpoArea = "acpo-area";
            public const string EfBatteryTest = "ef-battery-test";
        }
        #endregion

        #region Public Methods
        public override bool SetFromMessage(IMessage response)
        {
            // For example, Starting 3 and Ending 3 takes the single path, while Starting 3 and
            // Ending 5 takes the multiple path.
            return Ending != Starting ? SetMultipleDGP(response) : SetSingleDGP(response);
        }
        #endregion

        #region Private/Protected Methods
        private bool SetSingleDGP(IMessage response)
        {
            try
            {
                if (IsStatusMessage(response))
                {
                    StatusMessageCode code = GetStatusMessageCode(response);
                    Log.Info($"Received Status response. Code is {code}");
                    return GetStatusMessageCode(response) == StatusMessageCode.ACK;
                }

                if (response.Info.Id != SingleResponseMessage)
                {
                    Log.Info($"Received unexpected response message {response.Info.Id}.");
                    return false;
                }

                // Every field is read at index 0, because a dgp:record carries one DGP.
                var dgpId = GetProperty<int>(response, PropertyNames.DgpId, 0);
                Log.Info($"Processing dgp:record properties for dgpId {dgpId}");
                // RetrievedItems is replaced rather than appended to, so only the latest record is
                // kept.
                RetrievedItems = new List<DGPInfo>
                {
                    new DGPInfo()
                    {
                        // DgpType is cast straight from the integer the message holds, and
                        // AcpoArea is read through GetIntOrNullableProperty, so it may be null.
                        DgpId = dgpId,
                        DgpType = (DGPType)GetProperty<int>(response, PropertyNames.DgpType, 0),
                        Poll = GetProperty<bool>(response, PropertyNames.Poll, 0),
                        AcpoArea = GetIntOrNullableProperty(response, PropertyNames.AcpoArea, 0),
                        EfBatteryTest = GetProperty<int>(response, PropertyNames.EfBatteryTest, 0),
                    }
                };

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception thrown attempting to retrieve properties from response message.");
                // The exception is logged and then rethrown, so a malformed record reaches the
                // caller as an exception rather than as false.
                throw;
            }
        }

        private bool SetMultipleDGP(IMessage response)
        {
            if (IsStatusMessage(response))
            {
                StatusMessageCode code = GetStatusMessageCode(response);
                Log.Info($"Received Status response. Code is {code}");
                return GetStatusMessageCode(response) == StatusMessageCode.ACK;
            }

            if (response.Info.Id != MultiResponseMessage)
            {
                return false;
            }

            try
            {
                // Each attribute of the array reply is written to the console, with a null written
                // as an empty line, and the call then reports success; RetrievedItems is left as
                // it was.
                foreach (var s in response.Info.Attributes)
                {
                    Console.WriteLine(s ?? "");
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception thrown attempting to retrieve properties from response message.");
                throw;
            }
        }
        #endregion
    }
}
