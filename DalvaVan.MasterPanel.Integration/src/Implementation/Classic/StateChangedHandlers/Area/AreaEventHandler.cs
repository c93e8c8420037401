/*
 * Turns an area entry-timer-started state change into an AreaPanelEventData carrying the area
 * number and reported time, then passes it to the caller's callback. The base time-based handling
 * runs first, and ReportedTime is read after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ace;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Area;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedHandlers.Area
{
    class AreaEventHandler : TimeBasedEventHandler
    {
        /// <summary>
        /// Message ids listed as this handler's keys; each raised event is tagged with the id that
        /// arrived.
        /// </summary>
        private static readonly List<string> _handlerKeys =
                    new List<string>(
                        new[]
                            {
                                "change-of-state:area-entry-timer-started"
                            });

        protected class PropertyNames
        {
            public const string Area = "area";
        }

        public override List<string> HandlerKeys
        {
            get { return _handlerKeys; }
        }

        public override void HandleStateChange(IMessage message,
                                               OnPanelEventData onPanelEventData)
        {
            base.HandleStateChange(message, onPanelEventData);

            int areaId = GetProperty<int>(message, PropertyNames.Area, 0);

            Log.Info(String.Format("Retrieved AreaId: {0} from incoming state change message {1}", areaId, message.Info.Id));

            // Without a callback, the area is still read and logged, but no event is raised.
            if (onPanelEventData != null)
            {
                onPanelEventData(new AreaPanelEventData(message.Info.Id)
                {
                    AreaId = areaId,
                    ReportedDateTime = ReportedTime
                });
            }
        }
    }
}
