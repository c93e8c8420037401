/*
 * Wraps a list of RAS info entries behind the IListPanelData interface.
 */
using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class RASInfoListPanelData : IListPanelData<RASInfoPanelData>
    {
        public List<RASInfoPanelData> ListPanelData { get; set; }
    }
}
