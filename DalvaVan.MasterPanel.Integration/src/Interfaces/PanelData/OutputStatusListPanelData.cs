/*
 * Wraps a list of output status entries behind the IListPanelData interface.
 */
using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class OutputStatusListPanelData : IListPanelData<OutputStatusPanelData>
    {
        public List<OutputStatusPanelData> ListPanelData { get; set; }
    }
}
