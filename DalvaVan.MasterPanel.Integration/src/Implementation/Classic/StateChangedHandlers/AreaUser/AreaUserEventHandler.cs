/*
 * Converts area arming, disarming, part-set, burglar-cancel and exit-fault state changes into
 * AreaUserPanelEventData. The event holds the area and user numbers plus the reported time and
 * goes to the supplied callback. The base time-based handling runs first, and ReportedTime is read
 * only after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ace;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.AreaUser;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedHandlers.AreaUser
{
    class AreaUserEventHandler : TimeBasedEventHandler
    {
        /// <summary>
        /// Every listed id is handled the same way: area and user are read at index 0, and the
        /// event keeps message.Info.Id, so consumers tell the changes apart by that id.
        /// </summary>
        private static readonly List<string> _handlerKeys =
                    new List<string>(
                        new[]
                            {
                                "change-of-state:area-armed",
                        "change-of-state:area-armed-automatically-by-tz",
                        "change-of-state:area-armed-whilst-in-exit-time",
                        "change-of-state:area-disarmed-automatically-by-tz",
                        "change-of-state:area-disarmed-after-during-alarm",
                        "change-of-state:area-disarmed-whilst-in-exit-time",
                        "change-of-state:area-disarmed",
                        "change-of-state:area-disarmed-whilst-in-exit-time",
                        "change-of-state:area-secured-partset",
                        "change-of-state:burglar-cancel",
                        "change-of-state:exit-area-fault",
                        "change-of-state:exit-fault"
                            });

        protected class PropertyNames
        {
            public const string Area = "area";
            public const string User = "user";
        }

        public override List<string> HandlerKeys
        {
            get { return _handlerKeys; }
        }

        public override void HandleStateChange(IMessage message,
                                               OnPanelEventData onPanelEventData)
        {
            base.HandleStateChange(message, onPanelEventData);

            // Both numbers are read from index 0 of their properties; a failed read propagates out
            // of this method, since nothing here catches it.
            int areaId = GetProperty<int>(message, PropertyNames.Area, 0);
            int userId = GetProperty<int>(message, PropertyNames.User, 0);

            Log.Info(String.Format("Retrieved AreaId: {0} UserId: {1} from incoming state change message {2}", areaId, userId, message.Info.Id));

            // With no callback, the values are only logged.
            if (onPanelEventData != null)
            {
                onPanelEventData(new AreaUserPanelEventData(message.Info.Id)
                {
                    AreaId = areaId,
                    UserId = userId,
                    ReportedDateTime = ReportedTime
                });
            }
        }
    }
}
