/*
 * Contract for producing an area's display name; DevicesModule chooses the implementation from
 * configuration.
 */
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces
{
    public interface IAreaNameProvider
    {
        string GetAreaName(Objects.MasterPanel panel, AreaInfoPanelData area);
    }
}
