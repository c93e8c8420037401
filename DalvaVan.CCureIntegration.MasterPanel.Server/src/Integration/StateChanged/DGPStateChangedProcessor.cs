/*
 * Copies a DGP update from the panel onto its stored CCure record. Process casts the entity and
 * passes UpdateDGP a lambda that merges changes from the DGP info and status. A true result
 * becomes Success_CCureObjectChanged. An exception, such as a failed cast, is logged and ends in
 * Success.
 */
using System;

using NLog;

using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.StateChanged
{
    public class DGPStateChangedProcessor : IStateChangedProcessor
    {
        public StateChangeCategory SupportedCategory => StateChangeCategory.DGP;

        public ProcessResult Process(Objects.MasterPanel panel, IUpdatedPanelEntity data)
        {
            try
            {
                var updated = (DGPUpdatedPanelEntity)data;

                _log.Info($"Received DGPUpdatedPanelEntity: Event {updated.PanelEventData.GetType()}");

                // The record is keyed by panel.ObjectID and the id from DGPStatus, not DGPInfo;
                // info changes are merged first, then status changes.
                var result = CCurePersistence.UpdateDGP(panel.ObjectID, updated.DGPStatus.Id, dgp => dgp.GetPropertyChanges(updated.DGPInfo).Merge(dgp.GetPropertyChanges(updated.DGPStatus)));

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
