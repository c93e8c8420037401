/*
 * Applies an output status list from one panel to existing MasterPanelOutput records, matched by
 * the panel's object id and the output id. This handler never adds records. A single match is
 * updated when the item is present and deleted when it is absent. Zero matches or a null result
 * leave the item alone, and duplicates are logged and skipped. Exceptions are caught per item so
 * the remaining outputs are still handled.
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
    public static class OutputStatusListPanelDataHandler
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public static void Handle(Objects.MasterPanel panel, OutputStatusListPanelData opList)
        {
            opList.ListPanelData.ForEach(op =>
            {
                try
                {
                    // Check if we already have a record
                    using (var items = CCurePersistence.FindObjects(typeof (MasterPanelOutput),
                        "PanelId = ? AND OutputId = ?", panel.ObjectID, op.Id))
                    {
                        if (items != null)
                        {
                            var cnt = items.FullCollectionCount;

                            if (cnt > 1)
                            {
                                _logger.Error($"More than 1 item found in Output collection with PanelId: {panel.ObjectID} Output Id: {op.Id}");
                                // Leaves the lambda for this output only, and the loop moves on.
                                return;
                            }

                            if (cnt == 1)
                            {
                                var panelOutput = (MasterPanelOutput)items[0];

                                if (op.IsPresent)
                                {
                                    // Status data for a present output becomes property changes on
                                    // the found record, which are then saved.
                                    CCurePersistence.UpdateObject(panelOutput.GetPropertyChanges(op));
                                }
                                else
                                {
                                    CCurePersistence.DeleteObject(panelOutput.ObjectKey);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex,  $"Exception thrown synchronizing panel Output. Panel Id: {panel.ObjectID}");
                }
            });
        }
    }
}
