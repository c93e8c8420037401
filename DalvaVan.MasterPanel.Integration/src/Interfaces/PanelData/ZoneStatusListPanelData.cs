/*
 * Wraps a list of zone status entries as a single panel data item.
 */
using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class ZoneStatusListPanelData : IListPanelData<ZoneStatusPanelData>
    {
        public List<ZoneStatusPanelData> ListPanelData { get; set; }
    }
}
