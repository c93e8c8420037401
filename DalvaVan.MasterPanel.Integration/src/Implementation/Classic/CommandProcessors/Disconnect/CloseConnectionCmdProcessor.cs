using System;
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Disconnect
{
    public class CloseConnectionCmdProcessor : CommandProcessor<AtsClassicPanel, CloseConnectionCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string CloseConnectionCommand = "connection-control:hangupconnection";

        public CloseConnectionCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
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
                Logger.Error("Required properties not set. Cannot build request.");
                return null;
            }

            try
            {
                var request = MessageFactory.CreateMessage(CloseConnectionCommand);
                return request;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception thrown building OpenConnection message.");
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
            return true;
        }

    }
}
