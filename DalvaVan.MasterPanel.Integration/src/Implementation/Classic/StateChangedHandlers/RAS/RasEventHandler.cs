/*
 * Two handlers turn remote access station state-change messages into event objects: one for plain
 * station events, and one for events that also name a user. Each lists the message ids it answers
 * to and lets the time-based base class read the report time first. It then reads the station
 * number, and the user number where present, and passes a new event to the callback if one is
 * given.
 */
using System.Collections.Generic;
using Ace;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.RAS;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedHandlers.RAS
{
    internal class RasEventHandler : TimeBasedEventHandler
    {
        private const string RAS = "ras";

        private static readonly List<string> _handlers = new List<string>
        {
            "change-of-state:ras-cpu-restart",
            "change-of-state:ras-offline",
            "change-of-state:ras-online",
            "change-of-state:ras-tamper-inhibit-restore",
            "change-of-state:ras-tamper-inhibit",
            "change-of-state:ras-tamper-restore",
            "change-of-state:ras-tamper",
            "change-of-state:ras-de-polled",
            "change-of-state:ras-polled"
        };

        public override List<string> HandlerKeys => _handlers;
        
        public override void HandleStateChange(IMessage message, OnPanelEventData onPanelEventData)
        {
            // The base call stores the message's date in ReportedTime, which is read below; an
            // invalid date makes it throw, and then no event is raised.
            base.HandleStateChange(message, onPanelEventData);

            // The event carries whatever GetProperty returns here, including the 0 passed as its
            // fallback; the id gets no range check.
            int rasId = GetProperty<int>(message, RAS, 0);
            Log.Info($"Retrieved RAS {rasId} from incoming state change message");

            var eventData = new RASPanelEventData(message.Info.Id)
            {
                ReportedDateTime = ReportedTime,
                RASId = rasId
            };

            onPanelEventData?.Invoke(eventData);
        }
    }

    internal class RasUserEventHandler : TimeBasedEventHandler
    {
        private const string RAS = "ras";
        private const string User = "user";

        /// <summary>
        /// These ids go to this handler rather than the plain one because their messages are read
        /// for a user property as well as the station.
        /// </summary>
        private static readonly List<string> _handlers = new List<string>
        {
            "change-of-state:ras-uninhibited",
            "change-of-state:ras-inhibited",
            "change-of-state:code-entered",
            "change-of-state:duress-code-entered",
            "change-of-state:duress-code-restored"
        };

        public override List<string> HandlerKeys => _handlers;

        public override void HandleStateChange(IMessage message, OnPanelEventData onPanelEventData)
        {
            base.HandleStateChange(message, onPanelEventData);

            int rasId = GetProperty<int>(message, RAS, 0);
            int userId = GetProperty<int>(message, User, 0);
            Log.Info($"Retrieved RAS # {rasId} User # {userId} from incoming state change message");

            onPanelEventData?.Invoke(new RASUserPanelEventData(message.Info.Id)
            {
                ReportedDateTime = ReportedTime,
                RASId = rasId,
                UserId = userId
            });
        }

    }


}
