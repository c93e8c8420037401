/*
 * Reconciles the stored MasterPanelZone records of one panel with a zone info list received from
 * that panel. Each zone is looked up by the panel's object id and the zone id. A single match is
 * updated when the zone is present and deleted when it is not, and no match creates a record only
 * for a present zone. Duplicate matches are logged and the zone is skipped. The zone name provider
 * is passed to both the update and the create path, and each zone runs in its own try block, so
 * one failure does not stop the rest.
 */
using System;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration;
using NLog;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    public static class ZoneInfoListPanelDataHandler
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public static void Handle(Objects.MasterPanel panel, ZoneInfoListPanelData zoneList,
            IZoneNameProvider zoneNameProvider)
        {
            zoneList.ListPanelData.ForEach(zone =>
                {
                    try
                    {
                        // Check if we already have a record
                        using (var items = CCurePersistence.FindObjects(typeof (MasterPanelZone),
                            "PanelId = ? AND ZoneId = ?", panel.ObjectID, zone.Id))
                        {
                            if (items != null)
                            {
                                // The match count chooses the branch: 0 creates, 1 updates or
                                // deletes, and more than 1 is logged as an error.
                                var cnt = items.FullCollectionCount;

                                if (cnt > 1)
                                {
                                    _logger.Error($"More than 1 item found in area collection with PanelId: {panel.ObjectID} Area Id: {zone.Id}");
                                    // Only the lambda for this zone returns, so ForEach continues
                                    // with the next zone.
                                    return;
                                }

                                if (cnt == 1)
                                {
                                    var panelZone = (MasterPanelZone)items[0];

                                    if (zone.IsPresent)
                                    {
                                        // Unlike the status handler, the update here also receives
                                        // the panel and the name provider, so name-related fields
                                        // can change along with the zone data.
                                        CCurePersistence.UpdateObject(panelZone.GetPropertyChanges(panel, zone, zoneNameProvider));
                                    }
                                    else
                                    {
                                        CCurePersistence.DeleteObject(panelZone.ObjectKey);
                                    }
                                }
                                else
                                {
                                    if (zone.IsPresent)
                                    {
                                        // Need to add a new one
                                        CCurePersistence.CreateAndSave<MasterPanelZone>(z => z.FromZonePanelData(panel, zone, zoneNameProvider));
                                    }
                                }
                            }
                            else
                            {
                                // A null lookup is handled like zero matches: a present zone is
                                // created and an absent zone is ignored.
                                if (zone.IsPresent)
                                {
                                    // Need to add a new one
                                    CCurePersistence.CreateAndSave<MasterPanelZone>(z => z.FromZonePanelData(panel, zone, zoneNameProvider));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"Exception thrown synchronizing panel area. Panel Id: {panel.ObjectID}");
                    }
                });
        }
    }
}
