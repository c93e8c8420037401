/*
 * Holds the new session key for the end step and accepts only a return.void reply, which carries
 * no data.
 */
using System;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.BeginChangeSessionKey
{
    public class EndChangeSessionKeyCmdStateObject : CommandStateObject
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string ResponseCommandName = "return.void";

        // in
        public byte[] NewSessionKeyBytes { get; set; }

        public override bool SetFromMessage(IMessage msg)
        {
            try
            {
                // A null msg throws here, and the catch below logs the exception and rethrows it.
                if (msg.Info.Id != ResponseCommandName)  {
                    _log.Error("Received message with id " + msg.Info.Id + ". Expected " + ResponseCommandName);
                    return false;
                }

                return true;
            }
            catch (Exception ex)  {
                _log.Error(ex, "Exception thrown attempting to set state object properties.");
                throw;
            }
        }

        public override bool CanBuildRequest()
        {
            // The request needs a non-empty key even though the key is not sent, because the
            // processor sets it on Panel after the reply.
            return NewSessionKeyBytes != null && NewSessionKeyBytes.Length > 0;
        }
    }
}
