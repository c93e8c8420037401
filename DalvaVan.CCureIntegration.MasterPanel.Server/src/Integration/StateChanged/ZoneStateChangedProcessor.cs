/*
 * Applies a zone update from the panel to the stored zone record. The constructor takes a zone
 * name provider that Process passes into the info comparison. Process casts the entity and hands
 * UpdateZone a lambda that merges changes from ZoneInfo with the panel and provider, from
 * ZoneStatus, and from GetSupervisionStateChanges on the whole entity. A true result becomes
 * Success_CCureObjectChanged; an exception is logged and becomes Success.
 */
using System;

using NLog;

using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.StateChanged
{
    public class ZoneStateChangedProcessor : IStateChangedProcessor
    {
        private readonly IZoneNameProvider _zoneNameProvider;

        public ZoneStateChangedProcessor(IZoneNameProvider zoneNameProvider)
        {
            _zoneNameProvider = zoneNameProvider;
        }

        public StateChangeCategory SupportedCategory => StateChangeCategory.Zone;

        public ProcessResult Process(Objects.MasterPanel panel, IUpdatedPanelEntity updatedPanelEntity)
        {
            try
            {
                var updated = (ZoneUpdatedPanelEntity)updatedPanelEntity;

                _log.Info(
                    $"Received ZoneUpdatedPanelEntity. Event: {updated.PanelEventData.GetType()}");

                // The zone is found by panel.ObjectID and ZoneInfo.Id, the same key
                // AreaZoneStateChangedProcessor uses, but only this processor also merges
                // supervision state changes.
                var result = CCurePersistence.UpdateZone(panel.ObjectID, updated.ZoneInfo.Id, z => z.GetPropertyChanges(panel, updated.ZoneInfo, _zoneNameProvider).Merge(z.GetPropertyChanges(updated.ZoneStatus)).Merge(z.GetSupervisionStateChanges(updated)));

                return result ? ProcessResult.Success_CCureObjectChanged : ProcessResult.Success;
            }
            catch (Exception e)
            {
                _log.Error(e, $"Exception thrown processing update. {updatedPanelEntity.PanelEventData.GetType()}");
            }

            // Reached only when the try block threw.
            return ProcessResult.Success;
        }

        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
    }
}
