/*
 * Applies a RAS update to the stored RAS record. Process casts the entity and calls UpdateRAS with
 * a lambda that merges three sets of changes. These come from RASInfo, from RASStatus, and from
 * GetDuressCodeEntered on the whole entity. A true result is reported as
 * Success_CCureObjectChanged; an exception is logged and yields Success.
 */
using System;

using NLog;

using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.StateChanged
{
    public class RASStateChangedProcessor : IStateChangedProcessor
    {
        public StateChangeCategory SupportedCategory => StateChangeCategory.RAS;

        public ProcessResult Process(Objects.MasterPanel panel, IUpdatedPanelEntity data)
        {
            try
            {
                var updated = (RASUpdatedPanelEntity)data;

                _log.Info($"Received RASUpdatedPanelEntity: Event {updated.PanelEventData.GetType()}");

                // Keyed by panel.ObjectID and RASStatus.Id; the duress step receives updated
                // itself rather than its info or status.
                var result = CCurePersistence.UpdateRAS(panel.ObjectID, updated.RASStatus.Id, ras => ras.GetPropertyChanges(updated.RASInfo).Merge(ras.GetPropertyChanges(updated.RASStatus)).Merge(ras.GetDuressCodeEntered(updated)));

                return result ? ProcessResult.Success_CCureObjectChanged : ProcessResult.Success;
            }
            catch (Exception e)
            {
                _log.Error(e, $"Exception thrown processing update. {data.PanelEventData.GetType()}");
            }

            // Reached only when the try block threw.
            return ProcessResult.Success;
        }
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
    }
}
