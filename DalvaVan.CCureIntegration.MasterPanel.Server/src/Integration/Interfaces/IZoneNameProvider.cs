/*
 * Contract that resolves a zone's name from a panel and that zone's panel data.
 */
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces
{
    public interface IZoneNameProvider
    {
        string GetZoneName(Objects.MasterPanel panel, ZoneInfoPanelData zone);
    }
}
