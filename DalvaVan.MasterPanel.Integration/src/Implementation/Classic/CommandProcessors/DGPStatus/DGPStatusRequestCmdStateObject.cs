/*
 * Decodes a dgp-status:response that covers a range of DGPs into one DGPStatus per DGP in
 * RetrievedItems. The range runs from Starting to Ending, which come from the base class and are
 * each capped at 16. The reply holds one base dgp id at index 0 and then each DGP's flags at
 * indices 1 onward, so the nth item takes its flags from index n and its id from the base id plus
 * n minus 1. A status message ends the exchange and succeeds only on ACK, another message id
 * returns false, and any read failure is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DGPStatus
{
    public class DGPStatusRequestCmdStateObject : StartEndWithItemsCommandStateObject<DGPStatus>
    {
        #region Constructors
        #endregion

        #region Private/Protected Properties
        protected override int MaxStarting => 16;
        protected override int MaxEnding => 16;
        #endregion

        #region Public Methods
        public override bool SetFromMessage(IMessage response)
        {
            try
            {
                if (IsStatusMessage(response))
                {
                    StatusMessageCode code = GetStatusMessageCode(response);
                    Log.Info($"Received Status response. Code is {code}");
                    return GetStatusMessageCode(response) == StatusMessageCode.ACK;
                }

                if (response.Info.Id != ResponseMessage)
                {
                    Log.Info($"Received unexpected response message {response.Info.Id}.");
                    return false;
                }

                // The list is rebuilt for each decoded reply, so earlier results are dropped.
                RetrievedItems = new List<DGPStatus>();
                var dgpId = GetProperty<int>(response, PropertyConstants.DgpId, 0);
                // Runs Ending - Starting + 1 times: Starting 3 and Ending 5 gives indices 1, 2 and
                // 3, and if the reply's dgp value is 3 the items get ids 3, 4 and 5. If Ending is
                // below Starting the loop does not run and the list stays empty.
                for (var i = 1; i <= Ending - Starting + 1; i++)
                {
                    Log.Info($"Processing dgp-status:response for dgpId {dgpId} ");
                    RetrievedItems.Add(new DGPStatus()
                    {
                        DgpId = dgpId,
                        Polled = GetProperty<bool>(response, PropertyConstants.Polled, i),
                        Offline = GetProperty<bool>(response, PropertyConstants.Offline, i),
                        Inhibited = GetProperty<bool>(response, PropertyConstants.Inhibited, i),
                        TamperInhibited = GetProperty<bool>(response, PropertyConstants.TamperInhibited, i),
                        BatteryMissing = GetProperty<bool>(response, PropertyConstants.BatteryMissing, i),
                        BatteryTest = GetProperty<bool>(response, PropertyConstants.BatteryTest, i),
                        LowBattery = GetProperty<bool>(response, PropertyConstants.LowBattery, i),
                        MainsFail = GetProperty<bool>(response, PropertyConstants.MainFail, i),
                        BatteryTestFail =  GetProperty<bool>(response, PropertyConstants.BatteryTestFail, i),
                        FuseFail = GetProperty<bool>(response, PropertyConstants.FuseFail, i),
                        SirenFail = GetProperty<bool>(response, PropertyConstants.SirenFail, i),
                        Tamper = GetProperty<bool>(response, PropertyConstants.Tamper, i),
                        DipSw5 = GetProperty<bool>(response, PropertyConstants.DipSW5, i),
                        ClockedOutput = GetProperty<bool>(response, PropertyConstants.ClockedOutput, i),
                        InternalFlags = GetInternalFlags(response, i)
                    });
                    // Ids are derived by counting up from the single id in the reply rather than
                    // read per item, so they hold only if the reply's entries are consecutive.
                    dgpId++;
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
        /// Reads internal.1 through internal.MaxTamperSuffix, which is six flags, at the given item
        /// index and returns them in that order, so InternalFlags[0] holds internal.1.
        /// </summary>
        private bool[] GetInternalFlags(IMessage response, int index)
        {
            var flags = new List<bool>();
            for (var i = 1; i <= PropertyConstants.MaxTamperSuffix; i++)
            {
                flags.Add(GetProperty<bool>(response, $"{PropertyConstants.InternalBase}{i}", index));
            }

            return flags.ToArray();
        }
        #endregion

        #region Private/Protected Fields
        private static readonly string ResponseMessage = "dgp-status:response";
        #endregion

        #region Constants, Readonly
        private static class PropertyConstants
        {
            public const int MaxTamperSuffix = 6;
            public const string DgpId = "dgp";
            public const string Polled = "polled";
            public const string Offline = "off-line";
            public const string Inhibited = "inhibited";
            public const string TamperInhibited = "tamper-inhibited";
            public const string BatteryMissing = "battery-missing";
            public const string BatteryTest = "battery-test";
            public const string LowBattery = "low-batery";
            public const string MainFail = "main-fail";
            public const string BatteryTestFail = "battery-test-fail";
            public const string FuseFail = "fuse-fail";
            public const string SirenFail = "siren-fail";
            public const string Tamper = "tamper";
            public const string InternalBase = "internal.";
            public const string DipSW5 = "dipsw-5";
            public const string ClockedOutput = "clocked-output";
        }
        #endregion
    }
}
