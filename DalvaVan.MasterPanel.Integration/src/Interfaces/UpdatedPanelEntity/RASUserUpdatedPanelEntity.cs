/*
 * Pairs a RAS-user event with the info and status of the RAS involved, exposed both as a sequence
 * and as typed properties.
 */
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.RAS;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using System.Collections.Generic;
using System.Linq;

namespace DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity
{
    public class RASUserUpdatedPanelEntity : IUpdatedPanelEntity
    {
        public RASUserUpdatedPanelEntity(RASUserPanelEventData panelEventData,
            RASInfoPanelData areaInfo, RASStatusPanelData areaStatus)
        {
            PanelEventData = panelEventData;
            // The first argument must stay at index 0 and the second at index 1, because RASInfo
            // and RASStatus cast by position and would throw on any other order.
            ChangedEntities = new IPanelData[]
            {
                areaInfo, areaStatus
            };
        }

        public IPanelEventData PanelEventData { get; private set; }
        public IEnumerable<IPanelData> ChangedEntities { get; private set; }
        public RASInfoPanelData RASInfo => (RASInfoPanelData) ChangedEntities.ElementAt(0);
        public RASStatusPanelData RASStatus => (RASStatusPanelData) ChangedEntities.ElementAt(1);
    }
}
