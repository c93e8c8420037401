/*
 * Pairs an area-user event with the info and status of the area it affected, exposed both as a
 * sequence and as typed properties.
 */
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.AreaUser;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using System.Collections.Generic;
using System.Linq;

namespace DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity
{
    public class AreaUserUpdatedPanelEntity : IUpdatedPanelEntity
    {
        public AreaUserUpdatedPanelEntity(AreaUserPanelEventData panelEventData,
            AreaInfoPanelData areaInfo, AreaStatusPanelData areaStatus)
        {
            PanelEventData = panelEventData;
            // Index 0 holds the area info and index 1 the area status. AreaInfo and AreaStatus
            // cast those positions, so any other order would throw when they are read.
            ChangedEntities = new IPanelData[]
            {
                areaInfo, areaStatus
            };
        }

        public IPanelEventData PanelEventData { get; private set; }
        public IEnumerable<IPanelData> ChangedEntities { get; private set; }
        public AreaInfoPanelData AreaInfo => (AreaInfoPanelData) ChangedEntities.ElementAt(0);
        public AreaStatusPanelData AreaStatus => (AreaStatusPanelData) ChangedEntities.ElementAt(1);
    }
}
