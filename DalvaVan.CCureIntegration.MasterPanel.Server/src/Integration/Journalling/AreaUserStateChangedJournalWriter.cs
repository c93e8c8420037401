/*
 * Writes a journal entry when an area-user event arrives. Write checks that the entity and its
 * event data are area-user types, looks up the single stored area for the panel and area id,
 * builds a text message from the event and passes it to JournalWriter with the text-message tag.
 * Each failed check is logged and ends the call without writing.
 */
using NLog;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.AreaUser;
using System;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Journalling
{
    public class AreaUserStateChangedJournalWriter : IJournalWriter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Category this writer handles. DevicesModule registers the IJournalWriter types of this
        /// assembly together, so this value tells the writers apart.
        /// </summary>
        public StateChangeCategory SupportedCategory => StateChangeCategory.AreaUser;

        public void Write(int panelId, IUpdatedPanelEntity updatedPanelEntity)
        {
            var areaUserUpdatedPanelEntity = updatedPanelEntity as AreaUserUpdatedPanelEntity;
            if (areaUserUpdatedPanelEntity == null)
            {
                _logger.Error($"The object supplied to the class is not an AreaUserUpdatedPanelEntity instance");
                return;
            }

            // The area id comes from the event data, not the entity, so the event must be
            // area-user data too.
            var eventData = areaUserUpdatedPanelEntity.PanelEventData as AreaUserPanelEventData;
            if (eventData == null)
            {
                _logger.Error($"The PanelEventData is not a AreaUserPanelEventData instance. Cannot write a message");
                return;
            }

            var areaId = eventData.AreaId;

            // The two ? markers take panelId and areaId in order. The using block disposes the
            // result set, and it also tolerates a null result, which is handled below. An
            // exception from this lookup is outside the try and reaches the caller.
            using (var results = CCurePersistence.FindObjects(typeof(MasterPanelArea), $"PanelId = ? AND AreaId = ?", panelId, areaId))
            {
                if (results == null)
                {
                    _logger.Error($"Unable to retrieve an area with id {areaId} for panel {panelId}");
                    return;
                }

                // Zero matches and several matches both stop the write, so a missing or ambiguous
                // area never gets a journal entry.
                if (results.FullCollectionCount != 1)
                {
                    _logger.Error($"Found {results.FullCollectionCount} records for area {areaId} with panelId {panelId}");
                    return;
                }

                var area = results[0] as MasterPanelArea;

                if (area == null)
                {
                    _logger.Error($"Item with area {areaId} for panel {panelId} was not a MasterPanelArea. Item returned was of type {results[0]?.GetType()}");
                    return;
                }

                try
                {
                    // Only the text after the first colon is kept: "3:Closed" gives "Closed",
                    // "Closed" stays whole, and "a:b:c" gives just "b".
                    var eventStringParts = eventData.EventMessage.Split(':');
                    var eventText = eventStringParts.Length > 1 ? eventStringParts[1] : eventStringParts[0];

                    // 'area name' is now in 'Closed'
                    var message = $"Area {area.Name} is now in {eventText}";

                    
                    // write the journal message
                    JournalWriter.Write(area, eventData.ReportedDateTime, Objects.Journalling.MasterClassicJournalFormatBase.TAG_TextMessage, area.Name, message);
                }
                catch (Exception e)
                {
                    // Journal failures are logged with the area id and the raw event message and
                    // are not rethrown.
                    _logger.Error(e, $"Exception thrown attempting to write to journal. Area: {area.AreaId} Event: {eventData.EventMessage}");
                }
            }
        }
    }
}
