/*
 * Handles panel-level state events by journalling them, without updating any stored object. The
 * constructor picks, from all registered journal writers, the first one for the Panel category.
 * Process casts the entity and passes it, with panel.ObjectID, to that writer, returning Success
 * when it completes.
 */
using System.Collections.Generic;
using System.Linq;

using NLog;

using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.StateChanged
{
    public class PanelStateChangedProcessor : IStateChangedProcessor
    {
        private readonly IJournalWriter _journalWriter;

        public StateChangeCategory SupportedCategory => StateChangeCategory.Panel;

        public PanelStateChangedProcessor(IEnumerable<IJournalWriter> journalWriters)
        {
            // FirstOrDefault yields null when no writer reports Panel, and when several do, only
            // the first is used.
            _journalWriter = journalWriters.FirstOrDefault(j => j.SupportedCategory == StateChangeCategory.Panel);
        }

        public ProcessResult Process(Objects.MasterPanel panel, IUpdatedPanelEntity data)
        {
            // There is no try block here, so a wrong entity type throws InvalidCastException to
            // the caller instead of being logged.
            var updated = (SystemUpdatedPanelEntity)data;

            _log.Info($"Received SystemUpdatedPanelEntity: Event {updated.PanelEventData.GetType()}");

            _journalWriter.Write(panel.ObjectID, updated);

            // Success_CCureObjectChanged is not returned, as only a journal entry is written and
            // no stored object is updated.
            return ProcessResult.Success;
        }

        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
    }
}
