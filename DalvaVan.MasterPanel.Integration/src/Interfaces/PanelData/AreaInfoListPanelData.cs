using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    // This is treated as PanelData to allow sent to Sync process
    public class AreaInfoListPanelData : IListPanelData<AreaInfoPanelData>
    {
        public List<AreaInfoPanelData> ListPanelData { get; set; }
    }
}
