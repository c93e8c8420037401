/*
 * Contract for starting and stopping panel synchronisation; DevicesModule binds it to
 * MasterPanelSynchronizer with both name providers.
 */
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.MasterPanel.Integration.Interfaces;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces
{
    public interface IPanelSynchronizer
    {
        void Start(IMasterPanelDevice device, Objects.MasterPanel panelObject, object lockObj, int? zoneId = null, int? areaId = null);
        void Stop();
    }
}
