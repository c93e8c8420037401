/*
 * Builds the alarm-action:disarm-all-areas command, a message with no properties, and passes each
 * reply to DisarmAllAreasCmdStateObject, whose result becomes the outcome of the exchange.
 */
using System;
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DisarmAllAreas
{
    public class DisarmAllAreasCmdProcessor : CommandProcessor<AtsClassicPanel, DisarmAllAreasCmdStateObject>
    {
        #region Constructors
        public DisarmAllAreasCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }
        #endregion

        #region Private/Protected Properties
        protected override ILogger Logger => _log;
        #endregion

        #region Private/Protected Fields
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string DisarmAllAreasCommand = "alarm-action:disarm-all-areas";
        #endregion

        #region Private/Protected Methods
        protected override IMessage GetRequest()
        {
            // DisarmAllAreasCmdStateObject always returns true, so only a factory exception can
            // make GetRequest return null.
            if (!StateObject.CanBuildRequest())
            {
                Logger.Error("Required property AreaIds not set. Cannot build request.");
                return null;
            }

            try
            {
                return MessageFactory.CreateMessage(DisarmAllAreasCommand);
            }
            catch (Exception ex)
            {
                // Swallowing the exception here turns a factory failure into the same null result
                // as a refused request.
                Logger.Error(ex, "Exception thrown building DisarmAllAreas message.");
            }

            return null;
        }

        protected override bool HandleResponse(IMessage msg)
        {
            // True means the reply was accepted; DisarmAllAreasCmdStateObject.SetFromMessage
            // decides how status codes map to that.
            return StateObject.SetFromMessage(msg);
        }
        #endregion
    }
}
