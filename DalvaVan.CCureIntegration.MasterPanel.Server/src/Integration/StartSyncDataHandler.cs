/*
 * Marks a panel's synchronization as started and persists the property changes returned by
 * SetSyncStarted, skipping the write when it returns null.
 */
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration;
using NLog;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    public static class StartSyncDataHandler
    {
        public static void Handle(Objects.MasterPanel panel)
        {
            var propertyChanges = panel.SetSyncStarted();

            if (propertyChanges != null)
            {
                CCurePersistence.UpdateObject(propertyChanges);
            }
        }
    }
}
