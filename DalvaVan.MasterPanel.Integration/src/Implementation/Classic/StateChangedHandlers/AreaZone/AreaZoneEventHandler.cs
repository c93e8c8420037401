/*
 * Turns confirmation-alarm and confirmation-alarm-restore state changes into
 * AreaZonePanelEventData with the area, the zone and the reported time, and passes it to the
 * callback when one is given. The base time-based handling runs before any property is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ace;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.AreaZone;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedHandlers.AreaZone
{
    class AreaZoneEventHandler : TimeBasedEventHandler
    {
        /// <summary>
        /// Alarm and restore share one event type, and message.Info.Id tells them apart.
        /// </summary>
        private static readonly List<string> _handlerKeys =
                    new List<string>(new[]{
                        "change-of-state:confirmation-alarm",
                        "change-of-state:confirmation-alarm-restore"
                    });

        public override List<string> HandlerKeys
        {
            get { return _handlerKeys; }
        }

        protected class PropertyNames
        {
            public const string Area = "area";
            public const string Zone = "zone";
        }

        public override void HandleStateChange(IMessage message,
                                               OnPanelEventData onPanelEventData)
        {
            base.HandleStateChange(message, onPanelEventData);

            int areaId = GetProperty<int>(message, PropertyNames.Area, 0);
            // Area and zone both come from index 0; exceptions from these reads are not caught
            // here.
            int zoneId = GetProperty<int>(message, PropertyNames.Zone, 0);

            Log.Info(String.Format("Retrieved AreaId: {0} UserId: {1} from incoming state change message {2}", areaId, zoneId, message.Info.Id));

            // Without a callback, the values are read and logged, but no event is raised.
            if (onPanelEventData != null)
            {
                onPanelEventData(new AreaZonePanelEventData(message.Info.Id)
                {
                    AreaId = areaId,
                    ZoneId = zoneId,
                    ReportedDateTime = ReportedTime
                });
            }
        }
    }
}
