/*
 * Applies an area-zone status update from the panel to both the stored zone and its area. Process
 * casts the entity, then runs a zone update and an area update. Each update gets a lambda that
 * merges changes from the config info, named through the injected providers, with changes from the
 * status. If either update reports a change the result is Success_CCureObjectChanged; an exception
 * is logged and reported as Success.
 */
using System;

using NLog;

using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.StateChanged
{
    public class AreaZoneStateChangedProcessor : IStateChangedProcessor
    {
        private readonly IZoneNameProvider _zoneNameProvider;
        private readonly IAreaNameProvider _areaNameProvider;

        public AreaZoneStateChangedProcessor(IZoneNameProvider zoneNameProvider, IAreaNameProvider areaNameProvider)
        {
            _zoneNameProvider = zoneNameProvider;
            _areaNameProvider = areaNameProvider;
        }

        public StateChangeCategory SupportedCategory => StateChangeCategory.AreaZone;

        public ProcessResult Process(Objects.MasterPanel panel, IUpdatedPanelEntity data)
        {
            try
            {
                var updated = (AreaZoneUpdatedPanelEntity)data;
                _log.Info($"Received AreaZoneUpdatedPanelEntity: Event {updated.PanelEventData.GetType()}");

                // Both updates are stored in variables before the || below, so the area update
                // still runs when the zone update has already returned true.
                var zoneResult = CCurePersistence.UpdateZone(panel.ObjectID, updated.ZoneInfo.Id, zone => zone.GetPropertyChanges(panel, updated.ZoneInfo, _zoneNameProvider).Merge(zone.GetPropertyChanges(updated.ZoneStatus)));
                var areaResult = CCurePersistence.UpdateArea(panel.ObjectID, updated.AreaInfo.Id, area => area.GetPropertyChanges(panel, updated.AreaInfo, _areaNameProvider).Merge(area.GetPropertyChanges(updated.AreaStatus)));

                // zoneResult true and areaResult false gives Success_CCureObjectChanged; only both
                // false gives Success.
                return zoneResult || areaResult ? ProcessResult.Success_CCureObjectChanged : ProcessResult.Success;
            }
            catch (Exception e)
            {
                _log.Error(e, $"Exception thrown processing update. {data.PanelEventData.GetType()}");
            }

            // Reached only after an exception, so a failed cast or update is still reported as
            // Success.
            return ProcessResult.Success;
        }

        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
    }
}
