/*
 * Wraps a list of RAS status entries as a single panel data item.
 */
using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class RASStatusListPanelData : IListPanelData<RASStatusPanelData>
    {
        public List<RASStatusPanelData> ListPanelData { get; set; }
    }
}
