/*
 * Writes a journal entry when a RAS changes state. Write checks that the entity and its event data
 * are RAS types, takes the user id when the event carries one, and looks up the single stored RAS
 * for the panel and RAS id. It then passes a text message built from the event to JournalWriter
 * with the text-message tag. Each failed check is logged and ends the call without writing.
 */
using System;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.RAS;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;
using NLog;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Journalling
{
    public class RASStateChangedJournalWriter : IJournalWriter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Category this writer handles, which distinguishes it from the other IJournalWriter types
        /// registered together in DevicesModule.
        /// </summary>
        public StateChangeCategory SupportedCategory => StateChangeCategory.RAS;

        public void Write(int panelId, IUpdatedPanelEntity updatedPanelEntity)
        {
            var rasUpdatedPanelEntity = updatedPanelEntity as RASUpdatedPanelEntity;
            if (rasUpdatedPanelEntity == null)
            {
                _logger.Error($"The object supplied to the class is not a RASUpdatedPanelEntity instance");
                return;
            }

            var eventData = rasUpdatedPanelEntity.PanelEventData as RASPanelEventData;
            if (eventData == null)
            {
                _logger.Error($"The PanelEventData is not a RASPanelEventData instance. Cannot write a message");
                return;
            }

            var rasId = eventData.RASId;
            // A user id exists only when the event is RASUserPanelEventData; other RAS events
            // leave it null.
            var userOrNull = eventData is RASUserPanelEventData ? ((RASUserPanelEventData)eventData).UserId : default(int?);

            // The two ? markers take panelId and rasId in order. The using block disposes the
            // result set, and a null result is handled below. An exception from this lookup is
            // outside the try and reaches the caller.
            using (var results = CCurePersistence.FindObjects(typeof(MasterPanelRAS), $"PanelId = ? AND RASId = ?", panelId, rasId))
            {
                if (results == null)
                {
                    _logger.Error($"Unable to retrieve a RAS with id {rasId} for panel {panelId}");
                    return;
                }

                // Zero matches and several matches both stop the write, so no entry is made for a
                // missing or ambiguous RAS.
                if (results.FullCollectionCount != 1)
                {
                    _logger.Error($"Found {results.FullCollectionCount} records for ras {rasId} with panelId {panelId}");
                    return;
                }

                var ras = results[0] as MasterPanelRAS;

                if (ras == null)
                {
                    _logger.Error($"Item with RasId {rasId} for panel {panelId} was not a MasterPanelRAS. Item returned was of type {results[0]?.GetType()}");
                    return;
                }

                try
                {
                    // Only the text after the first colon is kept: "2:Armed" gives "Armed", and
                    // text without a colon stays whole.
                    var eventStringParts = eventData.EventMessage.Split(':');
                    var eventText = eventStringParts.Length > 1 ? eventStringParts[1] : eventStringParts[0];

                    // With user 4 this gives "RAS Front is now in Armed by userId 4". Without a
                    // user the message still ends in a space after the event text.
                    var message = $"RAS {ras.Name} is now in {eventText} {(!userOrNull.HasValue ? string.Empty : $"by userId {userOrNull}")}";
                 
                    // write the journal message
                    JournalWriter.Write(ras, eventData.ReportedDateTime, Objects.Journalling.MasterClassicJournalFormatBase.TAG_TextMessage, ras.Name, message);
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Exception thrown attempting to write to journal. RAS: {ras.RASId} Event: {eventData.EventMessage}");
                }
            }
        }
    }
}
