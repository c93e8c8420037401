/*
 * Builds a panel connection-open request and checks the reply. OpenConnectionCmdStateObject
 * carries the password. GetRequest turns it into a factory message with the password as its only
 * property, and HandleResponse reports whether the panel's reply is acknowledged. A password must
 * be set on the state object first; otherwise no message is produced.
 */
using System;
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Connect
{
    public class OpenConnectionCmdStateObject : ICommandStateObject
    {
        #region IMessageBuilder

        /// <summary>
        /// Only a null or empty password blocks the request; any other string, whitespace included,
        /// passes.
        /// </summary>
        public bool CanBuildRequest()
        {
            return !String.IsNullOrEmpty(Password);
        }

        #endregion IMessageBuilder

        /// <summary>
        /// Password to validate connection request with.
        /// </summary>
        public String Password { get; set; }

        /// <summary>
        /// Result of send command (success/fail).
        /// </summary>
        public Boolean Result { get; set; }
    }

    public class OpenConnectionCmdProcessor : MessageProcessors.CommandProcessors.CommandProcessor<AtsClassicPanel, OpenConnectionCmdStateObject>
        {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        #region Construction

        public OpenConnectionCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory)
            : base(panel, msgFactory)
        {

        }

        #endregion Construction

        #region CommandProcessor overrides

        protected override ILogger Logger
        {
            get { return _log; }
        }

        #endregion CommandProcessor overrides

        #region Message processing methods

        /// <summary>
        /// Build an Open Connection request message.
        /// </summary>
        /// <returns></returns>
        protected override IMessage GetRequest()
        {
            // A null return means no request was built, whether because the password was missing
            // or because creating the message or writing its property threw.
            if (!StateObject.CanBuildRequest())
            {
                Logger.Error("Required properties not set. Cannot build request.");
                return null;
            }

            try
            {
                IMessage req = MessageFactory.CreateMessage(OpenConnectionCommand);
                req.SetProperty(PropertyNames.Password, 0, StateObject.Password);

                return req;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception thrown building OpenConnection message.");
            }

            return null;
        }

        /// <summary>
        /// Handle the response to the Open Connection request.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override Boolean HandleResponse(IMessage msg)
        {
            try
            {
                // The result comes from the base IsAcknowledged check. Any exception it throws is
                // logged and turned into false, so a reply that cannot be checked counts as a
                // failed open.
                return IsAcknowledged(msg);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return false;
        }

        #endregion Message processing methods

        #region Message property names

        private static class PropertyNames
        {
            public const String Password = "password";
        }

        #endregion Message property names

        /// <summary>
        /// Message id handed to the factory to create the open request.
        /// </summary>
        private static readonly String OpenConnectionCommand = "connection-control:open-connection";
    }
}
