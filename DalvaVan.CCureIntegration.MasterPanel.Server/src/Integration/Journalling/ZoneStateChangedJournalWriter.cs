/*
 * Writes a journal entry when a zone changes state. Write checks that the entity and its event
 * data are zone types, looks up the single stored zone for the panel and zone id, builds a text
 * message from the event and passes it to JournalWriter with the text-message tag. Each failed
 * check is logged and ends the call without writing.
 */
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Zone;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;
using NLog;
using System;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Journalling
{
    public class ZoneStateChangedJournalWriter : IJournalWriter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Category this writer handles, which distinguishes it from the other IJournalWriter types
        /// registered together in DevicesModule.
        /// </summary>
        public StateChangeCategory SupportedCategory => StateChangeCategory.Zone;

        public void Write(int panelId, IUpdatedPanelEntity updatedPanelEntity)
        {
            var zoneUpdatedPanelEntity = updatedPanelEntity as ZoneUpdatedPanelEntity;
            if (zoneUpdatedPanelEntity == null)
            {
                _logger.Error($"The object supplied to the class is not a ZoneUpdatedPanelEntity instance");
                return;
            }

            // The zone id comes from the event data, so the event must be zone data as well as the
            // entity.
            var eventData = zoneUpdatedPanelEntity.PanelEventData as ZonePanelEventData;
            if (eventData == null)
            {
                _logger.Error($"The PanelEventData is not a ZonePanelEventData instance. Cannot write a message");
                return;
            }

            var zoneId = eventData.ZoneId;

            // The two ? markers take panelId and zoneId in order. The using block disposes the
            // result set, and a null result is handled below. An exception from this lookup is
            // outside the try and reaches the caller.
            using (var results = CCurePersistence.FindObjects(typeof(MasterPanelZone), $"PanelId = ? AND ZoneId = ?", panelId, zoneId))
            {
                if (results == null)
                {
                    _logger.Error($"Unable to retrieve a zone with id {zoneId} for panel {panelId}");
                    return;
                }

                // Zero matches and several matches both stop the write, so a missing or ambiguous
                // zone never gets a journal entry.
                if (results.FullCollectionCount != 1)
                {
                    _logger.Error($"Found {results.FullCollectionCount} records for zone {zoneId} with panelId {panelId}");
                    return;
                }

                var zone = results[0] as MasterPanelZone;

                if (zone == null)
                {
                    _logger.Error($"Item with zoneId {zoneId} for panel {panelId} was not a MasterPanelZone. Item returned was of type {results[0]?.GetType()}");
                    return;
                }

                try
                {
                    // Only the text after the first colon is kept: "4:Active" gives "Active",
                    // "Active" stays whole, and "a:b:c" gives just "b".
                    var eventStringParts = eventData.EventMessage.Split(':');
                    var eventText = eventStringParts.Length > 1 ? eventStringParts[1] : eventStringParts[0];

                    // 'zone name' is now in 'active'
                    var message = $"Zone {zone.Name} is now in {eventText}";

                    // write the journal message
                    JournalWriter.Write(zone, eventData.ReportedDateTime, Objects.Journalling.MasterClassicJournalFormatBase.TAG_TextMessage, zone.Name, message);
                }
                catch (Exception e)
                {
                    // Journal failures are logged with the zone id and the raw event message and
                    // are not rethrown.
                    _logger.Error(e, $"Exception thrown attempting to write to journal. Zone: {zone.ZoneId} Event: {eventData.EventMessage}");
                }
            }
        }
    }
}
