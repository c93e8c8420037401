/*
 * Wraps a list of output info entries behind the IListPanelData interface.
 */
using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class OutputInfoListPanelData : IListPanelData<OutputInfoPanelData>
    {
        public List<OutputInfoPanelData> ListPanelData { get; set; }
    }
}
