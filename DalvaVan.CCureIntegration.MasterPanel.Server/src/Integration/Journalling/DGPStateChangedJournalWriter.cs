/*
 * Writes a journal entry when a DGP changes state. Write accepts any of three DGP event data
 * shapes, general, siren-monitor fail or fuse fail, and looks up the single stored DGP for the
 * panel and DGP id. It then builds a message from the event text plus optional siren and fuse
 * suffixes and passes it to JournalWriter with the text-message tag. Each failed check is logged
 * and ends the call without writing.
 */
using NLog;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.DGP;
using System;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Journalling
{
    public class DGPStateChangedJournalWriter : IJournalWriter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Category this writer handles, which distinguishes it from the other IJournalWriter types
        /// registered together in DevicesModule.
        /// </summary>
        public StateChangeCategory SupportedCategory => StateChangeCategory.DGP;

        public void Write(int panelId, IUpdatedPanelEntity updatedPanelEntity)
        {
            var dgpUpdatedPanelEntity = updatedPanelEntity as DGPUpdatedPanelEntity;
            if (dgpUpdatedPanelEntity == null)
            {
                _logger.Error($"The object supplied to the class is not a DGPUpdatedPanelEntity instance");
                return;
            }

            // The same event data object is tried against three types. Each cast that fails yields
            // null, and the later steps use whichever casts succeeded.
            var eventData = dgpUpdatedPanelEntity.PanelEventData as DGPPanelEventData;
            var dgpSirenMonitorFailEventData = dgpUpdatedPanelEntity.PanelEventData as DGPPanelSirenMonitorFailEventData;
            var dgpFuseFailEventData = dgpUpdatedPanelEntity.PanelEventData as DGPPanelFuseFailEventData;

            // Writing is abandoned only when all three casts fail; one match is enough to
            // continue.
            if (eventData == null && dgpSirenMonitorFailEventData == null && dgpFuseFailEventData == null)
            {
                _logger.Error($"The PanelEventData is not a DgpPanelEventData instance. Cannot write a message");
                return;
            }

            var dgpId = eventData.DGPId;
            // Siren and fuse types stay null unless the matching specialised event data is
            // present.
            var sirenType = dgpSirenMonitorFailEventData != null ? (int?)dgpSirenMonitorFailEventData.SirenType : default(int?);
            var fuseType = dgpFuseFailEventData != null ? (int?)dgpFuseFailEventData.FuseType : default(int?);
            bool sireneMessageRequired;
            // A siren type above zero asks for the siren suffix. Zero, a negative value or no
            // siren data adds nothing.
            if (sirenType != null && sirenType > 0)
            {
                sireneMessageRequired = true;
            }
            else
            {
                sireneMessageRequired = false;
            }

            // The two ? markers take panelId and dgpId in order. The using block disposes the
            // result set, and a null result is handled below. An exception from this lookup is
            // outside the try and reaches the caller.
            using (var results = CCurePersistence.FindObjects(typeof(MasterPanelDGP), $"PanelId = ? AND DGPId = ?", panelId, dgpId))
            {
                if (results == null)
                {
                    _logger.Error($"Unable to retrieve a DGP with id {dgpId} for panel {panelId}");
                    return;
                }

                // Anything other than exactly one matching DGP stops the write.
                if (results.FullCollectionCount != 1)
                {
                    _logger.Error($"Found {results.FullCollectionCount} records for area {dgpId} with panelId {panelId}");
                    return;
                }

                var dgp = results[0] as MasterPanelDGP;

                if (dgp == null)
                {
                    _logger.Error($"Item with DgpId {dgpId} for panel {panelId} was not a MasterPanelDGP. Item returned was of type {results[0]?.GetType()}");
                    return;
                }

                try
                {
                    // Only the text after the first colon is kept: "5:Fuse fail" gives "Fuse
                    // fail", and text without a colon stays whole.
                    var eventStringParts = eventData.EventMessage.Split(':');
                    var eventText = eventStringParts.Length > 1 ? eventStringParts[1] : eventStringParts[0];

                    // 'dgp' is now in 'sirenmonitorfail'
                    // 'dgp' is now in 'fuse fail'
                    // 'dgp' is now in 'clear'
                    var message = $"DGP {dgp.Name} is now in {eventText}";

                    // Suffixes are appended in a fixed order, siren first and then fuse, so one
                    // message can carry both.
                    if (sireneMessageRequired == true)
                    {
                        message += $" - Sirene open or shortcircuit";
                    }
                    if (fuseType != null)
                    {
                        // Fuse type 0 and fuse type 1 each append their own block-fuse suffix, and
                        // any other value adds nothing. For example, "5:Fuse fail" with fuse type
                        // 1 on DGP "Main" gives "DGP Main is now in Fuse fail - Block Fuse 5 A".
                        switch (fuseType)
                        {
                            case 0:
                                message += $" - Block Fuse 3.15 A";
                                break;
                            case 1:
                                message += $" - Block Fuse 5 A";
                                break;
                        }
                    }
					
                    // write the journal message
                    JournalWriter.Write(dgp, eventData.ReportedDateTime, Objects.Journalling.MasterClassicJournalFormatBase.TAG_TextMessage, dgp.Name, message);
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Exception thrown attempting to write to journal. DGP: {dgp.DGPId} Event: {eventData.EventMessage}");
                }
            }
        }
    }
}
