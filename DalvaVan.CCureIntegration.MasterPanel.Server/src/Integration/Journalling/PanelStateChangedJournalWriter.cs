/*
 * Records a panel-level (system) state change in the journal against the panel's own CCure object.
 * Write requires a SystemUpdatedPanelEntity carrying SystemPanelEventData. It fetches the
 * Objects.MasterPanel whose ObjectID equals panelId and writes "Panel <name> is now in <state>".
 * PanelStateChangedProcessor calls it with panel.ObjectID, so panelId here is the CCure object id.
 */
using System;

using NLog;

using SoftwareHouse.CrossFire.Common.DataServiceLayer;

using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Panel;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;
using DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangedData;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Journalling
{
    public class PanelStateChangedJournalWriter : IJournalWriter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public StateChangeCategory SupportedCategory => StateChangeCategory.Panel;

        public void Write(int panelId, IUpdatedPanelEntity updatedPanelEntity)
        {
            if (!(updatedPanelEntity is SystemUpdatedPanelEntity systemUpdatedPanelEntity))
            {
                _logger.Error("The object supplied to the class is not a SystemUpdatedPanelEntity instance");
                return;
            }

            if (!(systemUpdatedPanelEntity.PanelEventData is SystemPanelEventData systemPanelEventData))
            {
                _logger.Error("The PanelEventData is not a SystemPanelEventData instance. Cannot write a message");
                return;
            }

            // Objects.MasterPanel is qualified because inside this namespace a bare MasterPanel
            // would resolve to the MasterPanel namespace segment, not the class.
            using (var collection = CCurePersistence.FindObjects(typeof(Objects.MasterPanel), "ObjectID = ?", panelId))
            {
                if (collection == null)
                {
                    _logger.Error($"Unable to retrieve a Panel with id {panelId}");
                    return;
                }
                // Zero rows and duplicate rows are both logged and skipped.
                if (collection.FullCollectionCount != 1)
                {
                    _logger.Error($"Found {collection.FullCollectionCount} records for panelId {panelId}");
                    return;
                }
                if (!(collection[0] is Objects.MasterPanel master))
                {
                    _logger.Error($"Item found for panel {panelId} was not a MasterPanelRAS. Item returned was of type {collection[0]?.GetType()}");
                    return;
                }

                try
                {
                    // State is the second colon-separated part when present, else the whole
                    // message; "System:Normal" gives "Normal".
                    var parts = systemPanelEventData.EventMessage.Split(':');
                    var state = parts.Length > 1 ? parts[1] : parts[0];

                    JournalWriter.Write(master, systemPanelEventData.ReportedDateTime, "TextMessage", master.Name, "Panel " + master.Name + " is now in " + state);
                }
                catch (Exception ex)
                {
                    // Logs the panel id and the raw message so a failed write can be matched to
                    // its event.
                    _logger.Error(ex, $"Exception thrown attempting to write to journal. Panel: {panelId} Event: {systemPanelEventData.EventMessage}");
                }
            }
        }
    }
}
