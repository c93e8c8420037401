/*
 * Produces OutputInfoListPanelData from an output request command state, mapping each retrieved
 * output record onto an OutputInfoPanelData with its id, event flag, time zone and inversion
 * settings.
 */
using System.Linq;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Output;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.DataBuilders
{
    class OutputInfoListPanelDataBuilder : PanelDataBuilder<OutputInfoListPanelData, OutputInfoPanelData, OutputInfo>
    {
        public static OutputInfoListPanelData Build(OutputRequestCmdStateObject outputInfoCmdState)
        {
            var result = BuildEmptyList(outputInfoCmdState);

            // BuildEmptyList returns null only when retrieved items exist; otherwise its
            // not-present placeholders are returned untouched.
            if (result == null)
            {
                result = new OutputInfoListPanelData();
                
                result.ListPanelData = outputInfoCmdState.RetrievedItems.Select(
                    d => new OutputInfoPanelData
                    {
                        Id = d.OutputId,
                        EventFlag = d.EventFlag,
                        TimeZone = d.TimeZone,
                        Invert = d.Invert,
                        InactiveDuringTZ = d.InactiveDuringTZ
                    }).ToList();
            }

            return result;
        }
    }
}
