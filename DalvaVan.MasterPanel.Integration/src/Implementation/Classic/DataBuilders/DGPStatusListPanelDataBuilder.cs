/*
 * Converts the DGP status records of a status request command state into DGPStatusPanelData
 * entries, one per record, with every flag copied unchanged. Records are only mapped when the
 * shared BuildEmptyList returns null, which means items were retrieved.
 */
using System.Linq;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DGPStatus;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.DataBuilders
{
    class DGPStatusListPanelDataBuilder : PanelDataBuilder<DGPStatusListPanelData, DGPStatusPanelData, DGPStatus>
    {
        public static DGPStatusListPanelData Build(DGPStatusRequestCmdStateObject dgpStatusCmdState)
        {
            // A non-null list here holds one not-present entry per id in the requested range and
            // is returned as it is.
            var result = BuildEmptyList(dgpStatusCmdState);

            if (result == null)
            {
                result = new DGPStatusListPanelData();

                // ToList runs the projection immediately, so the returned list does not re-read
                // RetrievedItems when it is enumerated.
                result.ListPanelData = dgpStatusCmdState.RetrievedItems.Select(
                    d => new DGPStatusPanelData
                    {
                        Id = d.DgpId,
                        Polled = d.Polled,
                        Offline = d.Offline,
                        Inhibited = d.Inhibited,
                        TamperInhibited = d.TamperInhibited,
                        BatteryMissing = d.BatteryMissing,
                        BatteryTest = d.BatteryTest,
                        LowBattery = d.LowBattery,
                        MainsFail = d.MainsFail,
                        BatteryTestFail = d.BatteryTestFail,
                        FuseFail = d.FuseFail,
                        SirenFail = d.SirenFail,
                        Tamper = d.Tamper,
                        InternalFlags = d.InternalFlags,
                        DipSw5 = d.DipSw5,
                        ClockedOutput = d.ClockedOutput
                    }).ToList();
            }

            return result;
        }
    }
}
