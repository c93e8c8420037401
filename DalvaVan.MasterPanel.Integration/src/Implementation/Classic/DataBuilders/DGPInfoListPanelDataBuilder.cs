/*
 * Builds the DGP info list panel data from a DGP request command state, copying each retrieved
 * record's fields. It falls back to BuildEmptyList's placeholder entries when none were retrieved.
 */
using System.Linq;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DGP;
using DalvaVan.MasterPanel.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using DGPType = DalvaVan.MasterPanel.Integration.Interfaces.DGPType;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.DataBuilders
{
    class DGPInfoListPanelDataBuilder : PanelDataBuilder<DGPInfoListPanelData, DGPInfoPanelData, DGPInfo>
    {
        public static DGPInfoListPanelData Build(DGPRequestCmdStateObject dgpCmdState)
        {
            var result = BuildEmptyList(dgpCmdState);

            if (result == null)
            {
                result = new DGPInfoListPanelData();

                // DgpType is cast straight to the interface-side DGPType enum, so the two numeric
                // codes must line up. A value with no named member still casts without error.
                result.ListPanelData = dgpCmdState.RetrievedItems.Select(
                    d => new DGPInfoPanelData
                    {
                        Id = d.DgpId,
                        DGPType = (DGPType)d.DgpType,
                        Poll = d.Poll,
                        AcpoArea = d.AcpoArea,
                        EfBatteryTest = d.EfBatteryTest
                    }).ToList();
            }

            return result;
        }
    }
}
