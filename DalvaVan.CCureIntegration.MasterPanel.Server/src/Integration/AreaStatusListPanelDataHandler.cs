/*
 * Applies status data from an area status list to existing MasterPanelArea records. It never
 * creates or deletes records, and it only updates when exactly one record matches the panel object
 * id and area id.
 */
using System;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using NLog;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using MasterPanelArea = DalvaVan.CCureIntegration.MasterPanel.Objects.MasterPanelArea;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    public static class AreaStatusListPanelDataHandler
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static void Handle(Objects.MasterPanel panel, AreaStatusListPanelData areaList)
        {
            areaList.ListPanelData.ForEach( area =>
            {
                try
                {
                    using (var coll = CCurePersistence.FindObjects(typeof(MasterPanelArea), "PanelId = ? AND AreaId = ?",
                        panel.ObjectID, area.Id))
                    {
                        // With a null collection, count is a null int?. Lifted comparisons against
                        // null are false, so neither branch runs and the area is skipped.
                        var count = coll?.FullCollectionCount;

                        if (count > 1)
                        {
                            // As in the info handler, duplicates are logged and not touched.
                            _logger.Error($@"More than 1 item found in area collection with PanelId: {panel.ObjectID} Area Id: {area.Id}");
                        }
                        else if (count == 1)
                        {
                            // The cast and index are safe only because count is exactly 1 here.
                            // GetPropertyChanges(area) supplies the status changes to write.
                            CCurePersistence.UpdateObject(((MasterPanelArea)coll[0]).GetPropertyChanges(area));
                        }
                    }
                }
                catch (Exception e)
                {
                    // Caught per area, so one failure does not end the loop.
                    _logger.Error(e, $@"Exception thrown synchronizing panel area. Panel Id: {panel.ObjectID}");
                }
            });
        }
    }
}
