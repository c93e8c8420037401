/*
 * For each area in a panel's area info list, finds the stored MasterPanelArea by panel object id
 * and area id, then creates, updates or deletes it depending on whether the panel reports the area
 * as present. A null result or zero matches with a present area leads to a new record. A single
 * match is updated with computed property changes, or deleted if the area is no longer present.
 * More than one match is only logged and left alone. Each area runs in its own try block, so one
 * failing area does not stop the rest.
 */
using System;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using NLog;
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    public static class AreaInfoListPanelDataHandler
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// areaNameProvider is only handed on to FromAreaPanelData and GetPropertyChanges, which
        /// decide the stored name.
        /// </summary>
        public static void Handle(Objects.MasterPanel panel, AreaInfoListPanelData areaList, IAreaNameProvider areaNameProvider)
        {
            areaList.ListPanelData.ForEach(area =>
            {
                try
                {
                    // The placeholders are positional: the first ? takes panel.ObjectID and the
                    // second area.Id. The collection is disposed at the end of the using block, so
                    // coll[0] is only read inside it.
                    using (var coll = CCurePersistence.FindObjects(typeof(MasterPanelArea), $@"PanelId = ? AND AreaId = ?", panel.ObjectID, area.Id))
                    {
                        // A null collection is handled like an empty one: a present area is
                        // created, and an absent one is only logged.
                        if (coll == null)
                        {
                            if (area.IsPresent)
                            {
                                _logger.Info(
                                    $@"The area id {area.Id} name: {area.Name} is present. Creating the area object.");
                                CCurePersistence.CreateAndSave<MasterPanelArea>(a => a.FromAreaPanelData(panel, area, areaNameProvider));
                            }
                            else
                            {
                                _logger.Info(
                                    $@"The area id {area.Id} is not present. Cannot do anything.");
                            }
                        }
                        else if (coll.FullCollectionCount > 1)
                        {
                            // Duplicate records are neither updated nor deleted, so they stay as
                            // they are until resolved elsewhere.
                            _logger.Error($@"More than 1 item found in area collection with PanelId: {panel.ObjectID} Area Id: {area.Id}");
                        }
                        else if (coll.FullCollectionCount == 1)
                        {
                            var mpa = (MasterPanelArea)coll[0];

                            if (area.IsPresent)
                            {
                                _logger.Info(
                                    $@"The area {area.Id} Name: {area.Name} - is present. Updating the object.");
                                // The existing record is updated with whatever GetPropertyChanges
                                // returns for the reported panel data.
                                CCurePersistence.UpdateObject(mpa.GetPropertyChanges(panel, area, areaNameProvider));
                            }
                            else
                            {
                                _logger.Info($@"The area id {area.Id} is not present. Deleting it.");
                                // The area is removed by its ObjectKey once the panel reports it
                                // as not present.
                                CCurePersistence.DeleteObject(mpa.ObjectKey);
                            }
                        }
                        else
                        {
                            // Zero matches. An absent area here is skipped silently, unlike the
                            // null branch, which logs it.
                            if (area.IsPresent)
                            {
                                _logger.Info($@"The area id {area.Id} name: {area.Name} is present. Creating the area object.");
                                CCurePersistence.CreateAndSave<MasterPanelArea>(a => a.FromAreaPanelData(panel, area, areaNameProvider));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The catch sits inside the lambda, so the ForEach goes on with the next area.
                    // The message carries the panel id but not the area id.
                    _logger.Error(e, $@"Exception thrown synchronizing panel area. Panel Id: {panel.ObjectID}");
                }
            });
        }
    }
}
