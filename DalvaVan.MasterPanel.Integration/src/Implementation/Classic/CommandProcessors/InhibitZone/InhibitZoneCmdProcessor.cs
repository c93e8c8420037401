using System;
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.InhibitZone
{
    public class InhibitZoneCmdProcessor : CommandProcessor<AtsClassicPanel, InhibitZoneCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string InhibitZoneCommand = "alarm-action:inhibit-zone";
        /// <summary>
        /// The name of the individual message properties
        /// </summary>
        private static class PropertyNames
        {
            public static readonly string ZoneId = "zone";
        }

        public InhibitZoneCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }

        protected override ILogger Logger => _log;

        /// <summary>
        /// Used by the base class to get the request to send to the panel.
        /// </summary>
        /// <returns></returns>
        protected override IMessage GetRequest()
        {
            if (!StateObject.CanBuildRequest())
            {
                Logger.Error("Required property ZoneId was not set. Cannot build request.");
                return null;
            }

            try
            {
                var request = MessageFactory.CreateMessage(InhibitZoneCommand);

                request.SetProperty(PropertyNames.ZoneId, 0, StateObject.ZoneId);

                return request;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception thrown building InhibitZone message.");
            }
            return null;
        }

        /// <summary>
        /// Used by the base class to determine if a response is expected and to handle it.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool HandleResponse(IMessage msg)
        {
            return IsAcknowledged(msg);
        }
    }
}
