/*
 * Builds the alarm-action:forced-arm-all-areas command, which is sent with no properties, and
 * forwards each reply to ForceArmAllAreasCmdStateObject. Any exception from the message factory is
 * logged and turned into a null request.
 */
using System;
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ForceArmAllAreas
{
    public class ForceArmAllAreasCmdProcessor : CommandProcessor<AtsClassicPanel, ForceArmAllAreasCmdStateObject>
    {
        #region Constructors
        public ForceArmAllAreasCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }
        #endregion

        #region Private/Protected Properties
        protected override ILogger Logger => _log;
        #endregion

        #region Private/Protected Fields
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string ArmAreasCommand = "alarm-action:forced-arm-all-areas";
        private static class PropertyNames
        {
            public const string Area = "area";
        }
        #endregion

        #region Private/Protected Methods
        protected override IMessage GetRequest()
        {
            // ForceArmAllAreasCmdStateObject always returns true, so this check never stops a
            // request made with that state object.
            if (!StateObject.CanBuildRequest())
            {
                Logger.Error("Required properties not set. Cannot build request.");
                return null;
            }

            try
            {
                return MessageFactory.CreateMessage(ArmAreasCommand);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception thrown building Arm Areas message.");
            }

            return null;
        }

        protected override bool HandleResponse(IMessage msg)
        {
            // The state object's verdict is returned unchanged: it is false only for a status
            // reply whose code is not ACK.
            return StateObject.SetFromMessage(msg);
        }
        #endregion
    }
}
