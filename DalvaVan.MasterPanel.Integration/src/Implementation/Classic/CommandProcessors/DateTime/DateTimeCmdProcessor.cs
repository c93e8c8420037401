/*
 * Sets the panel clock by sending a time-date:record message whose year, month, day, hour, minute
 * and second properties come from DateTimeCmdStateObject, then lets that state object judge the
 * reply. GetRequest returns null both when the state object refuses and when the factory or a
 * property write throws, and it logs each case.
 */
using System;
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DateTime
{
    public class DateTimeCmdProcessor : CommandProcessor<AtsClassicPanel, DateTimeCmdStateObject>
    {
        #region PublicFields
        /// <summary>
        /// Shared by every instance and returned through the Logger override.
        /// </summary>
        public static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        #endregion

        #region Constructors

        public DateTimeCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }
        #endregion

        #region Private/Protected Properties
        protected override ILogger Logger => _log;
        #endregion

        #region Private/Protected Fields
        private static readonly string SetDateTimeCommand = "time-date:record";
        #endregion
        
        #region Private Classes
        private class PropertyNames
        {
            public static string Year = "year";
            public static string Month = "month";
            public static string Day = "day";
            public static string Hour = "hour";
            public static string Minute = "minute";
            public static string Second = "second";
        }
        #endregion

        #region Private/Protected Methods
        protected override IMessage GetRequest()
        {
            if (!StateObject.CanBuildRequest())
            {
                Logger.Error("Cannot build the time-date:record request at this time.");
                return null;
            }

            try
            {
                var msgOut = MessageFactory.CreateMessage(SetDateTimeCommand);

                // When no time is set, the panel receives the host's local time at the moment the
                // request is built; for example, a call at 14:05:09 sends hour 14, minute 5 and
                // second 9.
                var dateTime = StateObject.DateTime ?? System.DateTime.Now;
                // Each part is written at index 0 as a separate integer, so fractions of a second
                // are not sent.
                msgOut.SetProperty(PropertyNames.Year, 0, dateTime.Year);
                msgOut.SetProperty(PropertyNames.Month, 0, dateTime.Month);
                msgOut.SetProperty(PropertyNames.Day, 0, dateTime.Day);
                msgOut.SetProperty(PropertyNames.Hour, 0, dateTime.Hour);
                msgOut.SetProperty(PropertyNames.Minute, 0, dateTime.Minute);
                msgOut.SetProperty(PropertyNames.Second, 0, dateTime.Second);

                return msgOut;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception thrown building time-date:record message.");
            }
            return null;
        }

        protected override bool HandleResponse(IMessage message)
        {
            return StateObject.SetFromMessage(message);
        }
        #endregion
    }
}
