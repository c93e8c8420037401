/*
 * Default area naming. DevicesModule registers it under the name "Default" and falls back to it
 * when no configured provider loads.
 */
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.ComponentNameProviders
{
    public class AreaNameProvider : IAreaNameProvider
    {
        public string GetAreaName(Objects.MasterPanel panel, AreaInfoPanelData area)
        {
            // Returns the area's text word unchanged, null or empty included.
            return area.TextWord;
        }
    }
}
