/*
 * Pairs a zone event with the zone info and status records it changed, exposed both as a sequence
 * and as typed properties.
 */
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Zone;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using System.Collections.Generic;
using System.Linq;

namespace DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity
{
    public class ZoneUpdatedPanelEntity : IUpdatedPanelEntity
    {
        public ZoneUpdatedPanelEntity(ZonePanelEventData panelEventData, ZoneInfoPanelData zoneInfo,
            ZoneStatusPanelData zoneStatus)
        {
            PanelEventData = panelEventData;
            // Zone info is at index 0 and zone status at index 1. ZoneInfo and ZoneStatus cast
            // those positions, so changing the order would make both throw InvalidCastException.
            ChangedEntities = new IPanelData[]
            {
                zoneInfo, zoneStatus
            };
        }

        public IPanelEventData PanelEventData { get; private set; }
        public IEnumerable<IPanelData> ChangedEntities { get; private set; }
        public ZoneInfoPanelData ZoneInfo => (ZoneInfoPanelData) ChangedEntities.ElementAt(0);
        public ZoneStatusPanelData ZoneStatus => (ZoneStatusPanelData) ChangedEntities.ElementAt(1);
    }
}
