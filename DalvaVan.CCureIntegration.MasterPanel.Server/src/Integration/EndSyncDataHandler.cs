/*
 * Closes a panel synchronization. It logs the end, marks the panel's sync as complete with a
 * success flag, persists any resulting property changes, and writes a journal text message stamped
 * with the current UTC time.
 */
using System;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration;
using NLog;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    public static class EndSyncDataHandler
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public static void Handle(Objects.MasterPanel panel, SyncCompletePanelData stopData)
        {
            _logger.Info($"Panel Id: {panel.PanelId} - synchronization completed.");

            // Any status other than Failed counts as success, so only Failed gives false.
            var completionStatus = stopData.CompletionStatus !=
                                   SyncCompletePanelData.SyncCompleteStatus.Failed;

            var propertyChanges = panel.SetSyncComplete(completionStatus);

            // SetSyncComplete may return null, meaning there is nothing to write; the journal
            // entry is written in either case.
            if (propertyChanges != null)
            {
                CCurePersistence.UpdateObject(propertyChanges);
            }

            JournalWriter.Write(panel, DateTime.UtcNow, "TextMessage", panel.Name, $"Synchronization of panel {panel.PanelId} ended.");
        }
    }
}
