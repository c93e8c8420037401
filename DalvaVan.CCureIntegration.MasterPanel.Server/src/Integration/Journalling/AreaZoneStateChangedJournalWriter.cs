/*
 * Journals a state change of a zone within an area, recording it against the area rather than the
 * zone. Write checks that the entity and its event data are the area-zone types. It loads the
 * single MasterPanelArea matching the panel and the event's AreaId. It then writes a sentence
 * naming the area, the zone number and the state taken from the event message.
 */
using System;

using NLog;

using SoftwareHouse.CrossFire.Common.DataServiceLayer;

using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.AreaZone;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;
using DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangedData;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Journalling
{
    public class AreaZoneStateChangedJournalWriter : IJournalWriter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public StateChangeCategory SupportedCategory => StateChangeCategory.AreaZone;


        public void Write(int panelId, IUpdatedPanelEntity updatedPanelEntity)
        {
            if (!(updatedPanelEntity is AreaZoneUpdatedPanelEntity areaZoneUpdatedPanelEntity))
            {
                _logger.Error("The object supplied to the class is not an AreaZoneUpdatedPanelEntity instance");
                return;
            }

            if (!(areaZoneUpdatedPanelEntity.PanelEventData is AreaZonePanelEventData areaZonePanelEventData))
            {
                _logger.Error("The PanelEventData is not an AreaZonePanelEventData instance. Cannot write a message");
                return;
            }

            // ZoneId is carried into the message text and the error log only; no zone record is
            // looked up.
            var zoneId = areaZonePanelEventData.ZoneId;
            var areaId = areaZonePanelEventData.AreaId;

            // The query filters on area, not zone, so every zone of one area journals against the
            // same area object.
            using (var collection = CCurePersistence.FindObjects(typeof(MasterPanelArea), "PanelId = ? AND AreaId = ?", panelId, areaId))
            {
                if (collection == null)
                {
                    _logger.Error($"Unable to retrieve an area with id {areaId} for panel {panelId}");
                    return;
                }
                // Requires exactly one matching row; zero or several stop the write after logging
                // the count.
                if (collection.FullCollectionCount != 1)
                {
                    _logger.Error($"Found {collection.FullCollectionCount} records for area {areaId} with panelId {panelId}");
                    return;
                }

                if (!(collection[0] is MasterPanelArea foundArea))
                {
                    _logger.Error($"Item with AreaId {areaId} for panel {panelId} was not a MasterPanelArea. Item returned was of type {collection[0]?.GetType()}");
                    return;
                }

                try
                {
                    // "Zone:Alarm" yields "Alarm", and "Alarm" with no colon yields itself.
                    var parts = areaZonePanelEventData.EventMessage.Split(':');
                    var state = parts.Length > 1 ? parts[1] : parts[0];

                    // With area "Lobby", zone 5 and state "Alarm" the text is "Area Lobby (Zone 5)
                    // is now in Alarm".
                    JournalWriter.Write(foundArea, areaZonePanelEventData.ReportedDateTime, "TextMessage", foundArea.Name, $"Area {foundArea.Name} (Zone {zoneId}) is now in {state}");
                }
                catch (Exception ex)
                {
                    // Catches failures from the split and the journal call only; the lookup above
                    // runs outside this try.
                    _logger.Error(ex, $"Exception thrown attempting to write to journal. Area: {foundArea.AreaId} Zone: {zoneId} Event: {areaZonePanelEventData.EventMessage}");
                }
            }
        }
    }
}
