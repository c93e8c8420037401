/*
 * Wraps a list of DGP status entries behind the IListPanelData interface.
 */
using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class DGPStatusListPanelData : IListPanelData<DGPStatusPanelData>
    {
        public List<DGPStatusPanelData> ListPanelData { get; set; }
    }
}
