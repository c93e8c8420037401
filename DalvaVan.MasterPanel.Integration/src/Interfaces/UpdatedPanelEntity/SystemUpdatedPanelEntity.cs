/*
 * Wraps a system-wide event that changes no individual panel entity.
 */
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Panel;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity
{
    public class SystemUpdatedPanelEntity : IUpdatedPanelEntity
    {
        public SystemUpdatedPanelEntity(SystemPanelEventData panelEventData)
        {
            PanelEventData = panelEventData;
            // This is an empty array rather than null, so callers can enumerate ChangedEntities
            // without a null check and simply get no items.
            ChangedEntities = new IPanelData[0];
        }

        public IPanelEventData PanelEventData { get; private set; }

        public IEnumerable<IPanelData> ChangedEntities { get; private set; }
    }
}
