/*
 * Turns a stored panel's address, port, panel id and password into the settings used to talk to
 * it.
 */
using DalvaVan.MasterPanel.Integration.Interfaces;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    using MasterPanel = DalvaVan.CCureIntegration.MasterPanel.Objects.MasterPanel;

    public static class MasterPanelExtensions
    {
        public static MasterPanelCommSettings ToPanelCommSettings(this MasterPanel panel)
        {
            // IPAddress.Parse throws on a null or malformed IpAddress, so a bad stored address
            // fails here rather than at connect time.
            return new MasterPanelCommSettings
            {
                Address = System.Net.IPAddress.Parse(panel.IpAddress),
                Port = panel.Port,
                PanelId = panel.PanelId,
                Password = panel.Password
            };
        }
    }
}
