/*
 * Wraps a list of zone settings entries as a single panel data item.
 */
using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class ZoneInfoListPanelData : IListPanelData<ZoneInfoPanelData>
    {
        public List<ZoneInfoPanelData> ListPanelData { get; set; }
    }
}
