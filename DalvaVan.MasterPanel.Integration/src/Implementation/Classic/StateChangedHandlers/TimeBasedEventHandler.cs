/*
 * Base class for handlers whose messages carry the event time as separate year, month, day, hour,
 * minute and second properties. HandleStateChange builds these into ReportedTime, which derived
 * handlers read after calling it, so the base call must come first. The value stays on the
 * instance until the next message.
 */
using System;
using Ace;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangeHandlers;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedHandlers
{
    internal abstract class TimeBasedEventHandler : PanelEventHandler
    {
        /// <summary>
        ///     8 character names for properties defined in MessageIds.xml in ACE
        /// </summary>
        static class PropertyNames
        {
            public const string Year = "year";
            public const string Month = "month";
            public const string Day = "day";
            public const string Hour = "hour";
            public const string Minute = "minute";
            public const string Second = "second";
        }

        protected DateTime ReportedTime { get; set; }

        public override void HandleStateChange(IMessage message, OnPanelEventData onPanelEventData)
        {
            try
            {
                int year = GetProperty<int>(message, PropertyNames.Year, 0);
                int month = GetProperty<int>(message, PropertyNames.Month, 0);
                int day = GetProperty<int>(message, PropertyNames.Day, 0);
                int hour = GetProperty<int>(message, PropertyNames.Hour, 0);
                int minute = GetProperty<int>(message, PropertyNames.Minute, 0);
                int second = GetProperty<int>(message, PropertyNames.Second, 0);
                
                // DateTime rejects out-of-range parts, so a field left at the 0 fallback throws
                // here, such as month 0 or day 0; second 60 also throws.
                DateTime eventDate = new DateTime(year, month, day, hour, minute,second);
                
                Log.Info($"Retrieved DateTime {eventDate:G} from incoming state change message. {message.Info.Id}");

                ReportedTime = eventDate;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Exception thrown processing date and time from incoming state change message. {message.Info.Id}");
                // The exception is logged and rethrown, so ReportedTime keeps its previous value
                // and no derived handler raises an event.
                throw;
            }
        }

    }
}
