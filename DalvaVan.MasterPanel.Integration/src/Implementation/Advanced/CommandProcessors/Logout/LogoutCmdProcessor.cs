/*
 * Sends device.disconnect with no payload and passes the reply to the state object, which reports
 * success for any non-null message.
 */
using System;
using Ace;
using Ace.Ats;
using NLog;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.Logout
{
    public class LogoutCmdProcessor : CommandProcessor<AtsAdvancedPanel, LogoutCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string LogoutRequestCommand = "device.disconnect";

        public LogoutCmdProcessor(AtsAdvancedPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }

        protected override ILogger Logger
        {
            get
            {
                return _log;
            }
        }

        protected override IMessage GetRequest()
        {
            // CanBuildRequest is inherited from CommandStateObject, because the logout state
            // object does not override it.
            if (!StateObject.CanBuildRequest())
            {
                Logger.Error("Required properties not set. Cannot build request.");
                return null;
            }

            try {
                // A factory error is logged and turned into a null request instead of being
                // thrown.
                return MessageFactory.CreateMessage(LogoutRequestCommand);
            }
            catch (Exception ex) {
                Logger.Error(ex, "Exception thrown building UserInfo command");
            }

            return null;
        }

        protected override bool HandleResponse(IMessage response)
        {
            // No reply id is checked, so whatever message arrives completes the logout.
            return StateObject.SetFromMessage(response);
        }
    }
}
