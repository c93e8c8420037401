/*
 * Reconciles the stored MasterPanelOutput records of one panel with an output info list received
 * from that panel. Each item is looked up by the panel's object id and the output id. A single
 * match is updated when the item is present and deleted when it is not, and no match creates a
 * record only for a present item. Duplicate matches are logged and the item is skipped. Every item
 * has its own try block, so one failing output does not stop the others.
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
    public static class OutputInfoListPanelDataHandler
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public static void Handle(Objects.MasterPanel panel, OutputInfoListPanelData opList)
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
                            // The match count selects the branch: 0 creates, 1 updates or deletes,
                            // and more than 1 is an error.
                            var cnt = items.FullCollectionCount;

                            if (cnt > 1)
                            {
                                _logger.Error($"More than 1 item found in Output collection with PanelId: {panel.ObjectID} RAS Id: {op.Id}");
                                // Only the current item's lambda returns here, and ForEach
                                // continues with the next output.
                                return;
                            }

                            if (cnt == 1)
                            {
                                var panelOutput = (MasterPanelOutput)items[0];

                                if (op.IsPresent)
                                {
                                    // Changes derived from the incoming output data are applied to
                                    // the existing record.
                                    CCurePersistence.UpdateObject(panelOutput.GetPropertyChanges(op));
                                }
                                else
                                {
                                    CCurePersistence.DeleteObject(panelOutput.ObjectKey);
                                }
                            }
                            else
                            {
                                if (op.IsPresent)
                                {
                                    // Need to add a new one
                                    CCurePersistence.CreateAndSave<MasterPanelOutput>(
                                        z => z.FromOutputPanelData(panel, op));
                                }
                            }
                        }
                        else
                        {
                            // A null lookup is treated the same as zero matches, so a present
                            // output is created and an absent one is ignored.
                            if (op.IsPresent)
                            {
                                // Need to add a new one
                                CCurePersistence.CreateAndSave<MasterPanelOutput>(
                                    z => z.FromOutputPanelData(panel, op));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Exception thrown synchronizing panel Output. Panel Id: {panel.ObjectID}");
                }
            });
        }
    }
}
