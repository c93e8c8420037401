/*
 * Reconciles the stored MasterPanelDGP records of one panel with a DGP info list received from
 * that panel. Each list item is looked up by the panel's object id and the DGP id. A single match
 * is updated when the item is present and deleted when it is not, and no match leads to a new
 * record only when the item is present. Two or more matches are logged and left untouched. Each
 * item runs in its own try block, so a failure is logged and the loop goes on with the next item.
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
    public static class DGPInfoListPanelDataHandler
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public static void Handle(Objects.MasterPanel panel, DGPInfoListPanelData dgpList)
        {
            dgpList.ListPanelData.ForEach(dgp =>
            {
                try
                {
                    // Check if we already have a record
                    using (var items = CCurePersistence.FindObjects(typeof (MasterPanelDGP),
                        "PanelId = ? AND DGPId = ?", panel.ObjectID, dgp.Id))
                    {
                        if (items != null)
                        {
                            // FullCollectionCount picks the case: 0 creates, 1 updates or deletes,
                            // and 2 or more is treated as an error.
                            var cnt = items.FullCollectionCount;

                            if (cnt > 1)
                            {
                                _logger.Error($"More than 1 item found in DGP collection with PanelId: {panel.ObjectID} DGP Id: {dgp.Id}");
                                // This return leaves only the lambda for the current item, so
                                // ForEach still handles the rest; duplicates for DGP 3 do not stop
                                // DGP 4 from being processed.
                                return;
                            }

                            if (cnt == 1)
                            {
                                var panelDGP = (MasterPanelDGP)items[0];

                                if (dgp.IsPresent)
                                {
                                    // Property changes are built from the incoming item and
                                    // written to the existing record.
                                    CCurePersistence.UpdateObject(panelDGP.GetPropertyChanges(dgp));
                                }
                                else
                                {
                                    CCurePersistence.DeleteObject(panelDGP.ObjectKey);
                                }
                            }
                            else
                            {
                                if (dgp.IsPresent)
                                {
                                    // Need to add a new one
                                    CCurePersistence.CreateAndSave<MasterPanelDGP>(
                                        z => z.FromDGPPanelData(panel, dgp));
                                }
                            }
                        }
                        else
                        {
                            // A null lookup result is handled like a count of zero: a present item
                            // gets a new record, and an absent one needs nothing.
                            if (dgp.IsPresent)
                            {
                                // Need to add a new one
                                CCurePersistence.CreateAndSave<MasterPanelDGP>(
                                    z => z.FromDGPPanelData(panel, dgp));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Exception thrown synchronizing panel DGP. Panel Id: {panel.ObjectID}");
                }
            });
        }
    }
}
