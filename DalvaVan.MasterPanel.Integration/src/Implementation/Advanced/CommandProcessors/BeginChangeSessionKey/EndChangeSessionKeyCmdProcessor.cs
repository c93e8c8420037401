/*
 * Finishes a session key change. Once NewSessionKeyBytes is set on the state object, it sends
 * end.changeSessionKey with no payload. When the panel answers with return.void, it sets that key
 * on Panel, and only then does the new key take effect there.
 */
using System;
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.BeginChangeSessionKey
{
    public class EndChangeSessionKeyCmdProcessor : CommandProcessor<AtsAdvancedPanel, EndChangeSessionKeyCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string EndChangeSessionCmd = "end.changeSessionKey";

        public EndChangeSessionKeyCmdProcessor(AtsAdvancedPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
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
            if (!StateObject.CanBuildRequest()) {
                Logger.Error("Required property NewSessionKeyBytes was not set. Cannot build BeginChangeSessionKeyCommand.");
                return null;
            }

            try {
                return MessageFactory.CreateMessage(EndChangeSessionCmd);
            }
            catch (Exception ex) {
                Logger.Error(ex, "Exception thrown attempting to build EndChangeSessionKey command");
            }

            return null;
        }

        protected override bool HandleResponse(IMessage msg)
        {
            if (StateObject.SetFromMessage(msg))  {
                // The key changes only here, after a matching reply; a wrong reply id returns
                // false and leaves Panel's key untouched.
                Panel.SetEncryptionKey(StateObject.NewSessionKeyBytes);
                return true;
            }

            return false;
        }
    }
}
