/*
 * Pairs an output event with the output info and status records it changed, exposed both as a
 * sequence and as typed properties.
 */
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Output;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using System.Collections.Generic;
using System.Linq;

namespace DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity
{
    public class OutputUpdatedPanelEntity : IUpdatedPanelEntity
    {
        public OutputUpdatedPanelEntity(OutputPanelEventData panelEventData,
            OutputInfoPanelData areaInfo, OutputStatusPanelData areaStatus)
        {
            PanelEventData = panelEventData;
            // OutputInfo reads index 0 and OutputStatus reads index 1, so the first argument must
            // come first in this array. If the two were swapped, both casts would throw
            // InvalidCastException.
            ChangedEntities = new IPanelData[]
            {
                areaInfo, areaStatus
            };
        }

        public IPanelEventData PanelEventData { get; private set; }
        public IEnumerable<IPanelData> ChangedEntities { get; private set; }
        public OutputInfoPanelData OutputInfo => (OutputInfoPanelData) ChangedEntities.ElementAt(0);
        public OutputStatusPanelData OutputStatus => (OutputStatusPanelData) ChangedEntities.ElementAt(1);
    }
}
