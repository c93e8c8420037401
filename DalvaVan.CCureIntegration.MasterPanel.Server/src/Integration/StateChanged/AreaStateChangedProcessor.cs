/*
 * Applies area state updates from a panel to the stored area. The incoming entity is cast to an
 * area update and skipped when its area info is missing. Otherwise it is written through
 * CCurePersistence.UpdateArea with changes that combine area info and name (through the area name
 * provider), area status, and an area state change.
 */
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration;
using System;
using NLog;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.StateChanged
{
    public class AreaStateChangedProcessor : IStateChangedProcessor
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private readonly IAreaNameProvider _areaNameProvider;

        public AreaStateChangedProcessor(IAreaNameProvider areaNameProvider)
        {
            _areaNameProvider = areaNameProvider;
        }

        public StateChangeCategory SupportedCategory { get { return StateChangeCategory.Area; } }

        /// <summary>
        /// Returns Failure only when UpdateArea reports false. A skipped area and any caught
        /// exception, including a failed cast of data, both give Success.
        /// </summary>
        public ProcessResult Process(Objects.MasterPanel panel, IUpdatedPanelEntity data)
        {
            try
            {
                var updated = (AreaUpdatedPanelEntity)data;

                _log.Info($"Received AreaUpdatedPanelEntity: Event {updated.PanelEventData.GetType()}");

                // Without area info there is no area id to look up, so the update ends early with
                // Success.
                if (updated.AreaInfo == null)
                {
                    _log.Debug(
                        $"Area update on panel {panel.Name}. Area not known by CCURE, bypass updating.");
                    return ProcessResult.Success;
                }

                return CCurePersistence.UpdateArea(panel.ObjectID, updated.AreaInfo.Id, (area) =>
                {
                    // The callback merges the three change sets into one result, which is handed
                    // back to UpdateArea for the area found by panel object id and area id.
                    return area.GetPropertyChanges(panel, updated.AreaInfo, _areaNameProvider).Merge(area.GetPropertyChanges(updated.AreaStatus)).Merge(area.GetAreaStateChange(panel.ObjectID, updated));
                }) ? ProcessResult.Success : ProcessResult.Failure;
            }
            catch (Exception tan)
            {
                _log.Error(tan, $"Exception thrown processing update. {data.PanelEventData.GetType()}");
            }
            return ProcessResult.Success;
        }
    }
}
