/*
 * Turns zone-related state-change messages into ZonePanelEventData. The listed message ids route
 * here, and the base class first parses the report time. The zone number is then read and sent,
 * together with the message id, to the callback.
 */
using System.Collections.Generic;
using Ace;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Zone;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedHandlers.Zone
{
    /// <summary>
    ///     Handles the event data for MsgIds that are related to Zones
    /// </summary>
    internal class ZoneEventHandler : TimeBasedEventHandler
    {
        private const string Zone = "zone";

        /// <summary>
        /// Alarm, fault, mask and restore ids all produce one event type and are told apart only by
        /// the message id passed to the event constructor.
        /// </summary>
        private static readonly List<string> _handlers = new List<string>
           {
            "change-of-state:input-mask",
            "change-of-state:input-mask-restore",
            "change-of-state:input-fault",
            "change-of-state:input-fault-restore",
            "change-of-state:zone-in-mask-trouble",
            "change-of-state:zone-in-mask-trouble-restore",
            "change-of-state:zone-in-local-alarm",
            "change-of-state:zone-in-local-alarm-restored",
            "change-of-state:zone-in-fault",
            "change-of-state:zone-in-alarm",
            "change-of-state:zone-fault-restored",
            "change-of-state:confirm-panic-alarm-zone",
            "change-of-state:confirm-panic-alarm-zone-restore",
            "change-of-state:zone-arm-alarm",
            "change-of-state:zone-arm-alarm-restored",
            "change-of-state:zone-alarm-restored",
            "change-of-state:short-supervision",
            "change-of-state:short-supervision-restore",
            "change-of-state:zone-inhibited",
            "change-of-state:zone-uninhibited",
            "change-of-state:zone-in-alarm-whilst-in-exit",
        };

        public override List<string> HandlerKeys => _handlers;

        public override void HandleStateChange(IMessage message, OnPanelEventData onPanelEventData)
        {
            // Must run first because it sets ReportedTime from the message; if the date fields are
            // invalid it throws before any event is raised.
            base.HandleStateChange(message, onPanelEventData);

            int zoneId = GetProperty<int>(message, Zone, 0);
            Log.Info($"Retrieved Zone {zoneId} from incoming state change message");

            // The null-conditional invoke means that, with no callback supplied, the event is
            // built and then discarded.
            onPanelEventData?.Invoke(new ZonePanelEventData(message.Info.Id)
            {
                ReportedDateTime = ReportedTime,
                ZoneId = zoneId
            });
        }
    }
}
