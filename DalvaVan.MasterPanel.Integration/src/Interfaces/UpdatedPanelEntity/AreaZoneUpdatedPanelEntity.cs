/*
 * Bundles an area-zone event with the four records it changed: the area's info and status, and the
 * zone's info and status.
 */
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.AreaZone;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using System.Collections.Generic;
using System.Linq;

namespace DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity
{
    public class AreaZoneUpdatedPanelEntity : IUpdatedPanelEntity
    {
        public AreaZoneUpdatedPanelEntity(AreaZonePanelEventData panelEventData, AreaInfoPanelData areaInfo,
            AreaStatusPanelData areaStatus, ZoneInfoPanelData zoneInfo, ZoneStatusPanelData zoneStatus)
        {
            PanelEventData = panelEventData;
            // The positions are fixed: area info at 0, area status at 1, zone info at 2 and zone
            // status at 3. Each typed property below casts its own position, so all four entries
            // must stay in this order or reading the properties throws InvalidCastException.
            ChangedEntities = new IPanelData[]
            {
                areaInfo, areaStatus, zoneInfo, zoneStatus
            };
        }

        public IPanelEventData PanelEventData { get; private set; }
        public IEnumerable<IPanelData> ChangedEntities { get; private set; }
        public AreaInfoPanelData AreaInfo => (AreaInfoPanelData) ChangedEntities.ElementAt(0);
        public AreaStatusPanelData AreaStatus => (AreaStatusPanelData) ChangedEntities.ElementAt(1);
        public ZoneInfoPanelData ZoneInfo => (ZoneInfoPanelData) ChangedEntities.ElementAt(2);
        public ZoneStatusPanelData ZoneStatus => (ZoneStatusPanelData) ChangedEntities.ElementAt(3);
    }
}
