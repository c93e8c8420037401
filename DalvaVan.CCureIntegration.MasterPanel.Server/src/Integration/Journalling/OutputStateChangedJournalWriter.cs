/*
 * Writes a journal line when a panel output changes state. Write accepts only an
 * OutputUpdatedPanelEntity whose event data is OutputPanelEventData. It finds the single
 * MasterPanelOutput stored under the panel id and the event's OutputId, then records "Output
 * <name> is now <state>" against it. A type mismatch, an empty or duplicated lookup and a journal
 * error are each logged and end the call with nothing written.
 */
using System;

using NLog;

using SoftwareHouse.CrossFire.Common.DataServiceLayer;

using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.StateChanged;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Output;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;
using DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangedData;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Journalling
{
    public class OutputStateChangedJournalWriter : IJournalWriter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public StateChangeCategory SupportedCategory => StateChangeCategory.Output;

        public void Write(int panelId, IUpdatedPanelEntity updatedPanelEntity)
        {
            if (!(updatedPanelEntity is OutputUpdatedPanelEntity outputUpdatedPanelEntity))
            {
                _logger.Error("The object supplied to the class is not an OutputUpdatedPanelEntity instance");
                return;
            }

            if (!(outputUpdatedPanelEntity.PanelEventData is OutputPanelEventData outputPanelEventData))
            {
                _logger.Error("The PanelEventData is not an OutputPanelEventData instance. Cannot write a message");
                return;
            }

            // The query pairs OutputId with panelId, so an output is identified by both numbers,
            // not by OutputId alone.
            var outputId = outputPanelEventData.OutputId;
            using (var collection = CCurePersistence.FindObjects(typeof(MasterPanelOutput), "PanelId = ? AND OutputId = ?", panelId, outputId))
            {
                if (collection == null)
                {
                    _logger.Error($"Unable to retrieve an output with id {outputId} for panel {panelId}");
                    return;
                }
                // FullCollectionCount is compared with 1, not just tested for non-empty, so a
                // duplicated output record is refused rather than one being picked.
                if (collection.FullCollectionCount != 1)
                {
                    _logger.Error($"Found {collection.FullCollectionCount} records for output {outputId} with panelId {panelId}");
                    return;
                }
                // The pattern match checks the type and binds foundOutput for the calls below; on
                // a mismatch the log shows the actual runtime type, or a blank if the item is
                // null.
                if (!(collection[0] is MasterPanelOutput foundOutput))
                {
                    _logger.Error($"Item with OutputId {outputId} for panel {panelId} was not a MasterPanelOutput. Item returned was of type {collection[0]?.GetType()}");
                    return;
                }

                try
                {
                    // Message "Output:On" splits into ["Output","On"], giving state "On"; any text
                    // after a second colon is dropped.
                    var parts = outputPanelEventData.EventMessage.Split(':');
                    var state = parts.Length > 1 ? parts[1] : parts[0];

                    // Unlike the area and panel writers there is no "in" before the state, giving
                    // e.g. "Output Siren is now On".
                    JournalWriter.Write(foundOutput, outputPanelEventData.ReportedDateTime, "TextMessage", foundOutput.Name, "Output " + foundOutput.Name + " is now " + state);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Exception thrown attempting to write to journal. Output: {foundOutput.OutputId} Event: {outputPanelEventData.EventMessage}");
                }
            }
        }
    }
}
