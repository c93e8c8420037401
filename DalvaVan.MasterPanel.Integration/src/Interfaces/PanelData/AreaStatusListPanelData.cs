/*
 * Wraps a list of area status entries so they can be handled through IListPanelData.
 */
using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class AreaStatusListPanelData : IListPanelData<AreaStatusPanelData>
    {
        public List<AreaStatusPanelData> ListPanelData { get; set; }
    }
}
