/*
 * Applies a RAS status list from one panel to existing MasterPanelRAS records, matched by the
 * panel's object id and the RAS id. This handler never creates records. A single match is updated
 * when the item is present and deleted when it is not. Zero matches or a null result are ignored,
 * and duplicate matches are logged and skipped. Each item's exceptions are caught and logged so
 * the remaining items are still processed.
 */
using System;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration;
using NLog;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    public static class RASStatusListPanelDataHandler
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public static void Handle(Objects.MasterPanel panel, RASStatusListPanelData rasList)
        {
            rasList.ListPanelData.ForEach(ras =>
            {
                try
                {
                    // Check if we already have a record
                    using (var items = CCurePersistence.FindObjects(typeof (MasterPanelRAS),
                        "PanelId = ? AND RASId = ?", panel.ObjectID, ras.Id))
                    {
                        if (items != null)
                        {
                            var cnt = items.FullCollectionCount;

                            if (cnt > 1)
                            {
                                _logger.Error($"More than 1 item found in RAS collection with PanelId: {panel.ObjectID} RAS Id: {ras.Id}");
                                // Returns from the current item's lambda only, so the following
                                // RAS items are still handled.
                                return;
                            }

                            if (cnt == 1)
                            {
                                var panelRAS = (MasterPanelRAS)items[0];

                                if (ras.IsPresent)
                                {
                                    // Status data for a present RAS becomes property changes that
                                    // are written to the found record.
                                    CCurePersistence.UpdateObject(panelRAS.GetPropertyChanges(ras));
                                }
                                else
                                {
                                    CCurePersistence.DeleteObject(panelRAS.ObjectKey);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex,  $"Exception thrown synchronizing panel RAS. Panel Id: {panel.ObjectID}");
                }
            });
        }
    }
}
