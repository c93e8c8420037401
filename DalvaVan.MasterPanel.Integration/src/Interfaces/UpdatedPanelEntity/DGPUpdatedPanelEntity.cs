/*
 * Pairs a DGP event with the DGP info and status records it changed, exposed both as a sequence
 * and as typed properties.
 */
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.DGP;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using System.Collections.Generic;
using System.Linq;

namespace DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity
{
    public class DGPUpdatedPanelEntity : IUpdatedPanelEntity
    {
        public DGPUpdatedPanelEntity(DGPPanelEventData panelEventData, DGPInfoPanelData info, DGPStatusPanelData status)
        {
            PanelEventData = panelEventData;
            // Info is stored first and status second. DGPInfo and DGPStatus read those two
            // positions by cast, so this order must match them.
            ChangedEntities = new IPanelData[] {info, status};
        }

        public IPanelEventData PanelEventData { get; private set; }
        public IEnumerable<IPanelData> ChangedEntities { get; private set; }
        public DGPInfoPanelData DGPInfo => (DGPInfoPanelData) ChangedEntities.ElementAt(0);
        public DGPStatusPanelData DGPStatus => (DGPStatusPanelData) ChangedEntities.ElementAt(1);
    }
}
