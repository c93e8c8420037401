/*
 * Updates the stored output record from an output status event. The cast entity supplies
 * OutputInfo and OutputStatus, and UpdateOutput gets a lambda that merges their property changes,
 * keyed by panel.ObjectID and the status id. A true result becomes Success_CCureObjectChanged and
 * false becomes Success; an exception is logged and also becomes Success.
 */
using System;

using NLog;

using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.StateChanged
{
    public class OutputStateChangedProcessor : IStateChangedProcessor
    {
        public StateChangeCategory SupportedCategory => StateChangeCategory.Output;

        public ProcessResult Process(Objects.MasterPanel panel, IUpdatedPanelEntity data)
        {
            try
            {
                var updated = (OutputUpdatedPanelEntity)data;

                _log.Info($"Received OutputUpdatedPanelEntity: Event {updated.PanelEventData.GetType()}");

                // The lambda receives the stored output, so both GetPropertyChanges calls run on
                // that same instance and Merge joins their results.
                var result = CCurePersistence.UpdateOutput(panel.ObjectID, updated.OutputStatus.Id, 
                    output => output.GetPropertyChanges(updated.OutputInfo)
                        .Merge(output.GetPropertyChanges(updated.OutputStatus)));

                return result ? ProcessResult.Success_CCureObjectChanged : ProcessResult.Success;
            }
            catch (Exception e)
            {
                _log.Error(e, $"Exception thrown processing update. {data.PanelEventData.GetType()}");
            }

            return ProcessResult.Success;
        }

        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
    }
}
