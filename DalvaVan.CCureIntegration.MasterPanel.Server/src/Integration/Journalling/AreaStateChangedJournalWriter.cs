/*
 * Turns an area state-change event from a panel into a text entry in the CCure journal. Write
 * first checks the entity and its event data by type, then looks up the one MasterPanelArea stored
 * for the panel and area ids. It then takes a state word from the event message and hands a
 * sentence to JournalWriter. A type mismatch, a failed lookup or a journal error is logged and
 * ends the call, so a bad event leaves a log line and no journal entry.
 */
using System;

using NLog;

using SoftwareHouse.CrossFire.Common.DataServiceLayer;

using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Area;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;
using DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangedData;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Journalling
{
    public class AreaStateChangedJournalWriter : IJournalWriter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Writers are matched to events by this category; PanelStateChangedProcessor picks its
        /// writer the same way.
        /// </summary>
        public StateChangeCategory SupportedCategory => StateChangeCategory.Area;

        public void Write(int panelId, IUpdatedPanelEntity updatedPanelEntity)
        {
            if (!(updatedPanelEntity is AreaUpdatedPanelEntity areaUpdatedPanelEntity))
            {
                _logger.Error("The object supplied to the class is not an AreaUpdatedPanelEntity instance");
                return;
            }

            if (!(areaUpdatedPanelEntity.PanelEventData is AreaPanelEventData areaPanelEventData))
            {
                _logger.Error("The PanelEventData is not a AreaPanelEventData instance. Cannot write a message");
                return;
            }

            var areaId = areaPanelEventData.AreaId;

            // The placeholders are bound in order, so panelId fills the first ? and areaId the
            // second. A using on a null result is allowed and skips Dispose, which lets the null
            // check below run inside the block.
            using (var collection = CCurePersistence.FindObjects(typeof(MasterPanelArea), "PanelId = ? AND AreaId = ?", panelId, areaId))
            {
                if (collection == null)
                {
                    _logger.Error($"Unable to retrieve an area with id {areaId} for panel {panelId}");
                    return;
                }
                // Zero matches and duplicates are treated alike: with two rows for one area the
                // source would be ambiguous, so nothing is written.
                if (collection.FullCollectionCount != 1)
                {
                    _logger.Error($"Found {collection.FullCollectionCount} records for area {areaId} with panelId {panelId}");
                    return;
                }
                if (!(collection[0] is MasterPanelArea foundArea))
                {
                    _logger.Error($"Item with area {areaId} for panel {panelId} was not a MasterPanelArea. Item returned was of type {collection[0]?.GetType()}");
                    return;
                }
                
                try
                { 
                    // Keeps the part after the first colon: "X:Armed" gives "Armed", "A:B:C" gives
                    // "B", and a message with no colon is used whole. A null message throws here
                    // and is caught below.
                    var parts = areaPanelEventData.EventMessage.Split(':');
                    var state = parts.Length > 1 ? parts[1] : parts[0];

                    // foundArea is the journal source object; with name "Lobby" and state "Armed"
                    // the text is "Area Lobby is now in Armed".
                    JournalWriter.Write(foundArea, areaPanelEventData.ReportedDateTime, "TextMessage", foundArea.Name, "Area " + foundArea.Name + " is now in " + state);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Exception thrown attempting to write to journal. Area: {foundArea.AreaId} Event: {areaPanelEventData.EventMessage}");
                }
            }            
        }
    }
}
