/*
 * Produces OutputStatusListPanelData from an output status request command state. Each retrieved
 * record gets an entry with its id and its active and inverted states, or the placeholder list is
 * returned when no items were retrieved.
 */
using System.Linq;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.OutputStatus;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.DataBuilders
{
    class OutputStatusListPanelDataBuilder : PanelDataBuilder<OutputStatusListPanelData, OutputStatusPanelData, OutputStatus>
    {
        public static OutputStatusListPanelData Build(OutputStatusRequestCmdStateObject outputInfoCmdState)
        {
            var result = BuildEmptyList(outputInfoCmdState);

            if (result == null)
            {
                result = new OutputStatusListPanelData();

                // An empty but non-null item collection gives an empty list here, not
                // placeholders.
                result.ListPanelData = outputInfoCmdState.RetrievedItems.Select(
                    d => new OutputStatusPanelData
                    {
                        Id = d.OutputId,
                        Active = d.Active,
                        Inverted = d.Inverted
                    }).ToList();
            }

            return result;
        }
    }
}
