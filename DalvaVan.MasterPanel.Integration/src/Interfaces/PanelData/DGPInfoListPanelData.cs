/*
 * Wraps a list of DGP info entries behind the IListPanelData interface.
 */
using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class DGPInfoListPanelData : IListPanelData<DGPInfoPanelData>
    {
        public List<DGPInfoPanelData> ListPanelData { get; set; }
    }
}
