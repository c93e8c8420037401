/*
 * Carries the data for the begin.changeSessionKey exchange. Callers fill EncryptionMode and
 * Password, and the processor stores its random bytes and the combined new key here.
 * SetFromMessage takes the panel's bytes from the data property of a return.changeSessionKey
 * reply.
 */
using System;
using Ace;
using DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.Encryption;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.BeginChangeSessionKey
{
    public class BeginChangeSessionKeyCmdStateObject : CommandStateObject
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string ResponseCommandName = "return.changeSessionKey";

        // in
        public EncryptionMode EncryptionMode { get; set; }
        public string Password { get; set; }
        public byte[] NewSessionKeyBytes { get; set; }
        public byte[] BeginChangeSessionKeyRandomBytes { get; set; }

        // out
        public byte[] ReturnChangeSessionKeyBytes { get; private set; }

        public override bool CanBuildRequest()
        {
            // Only the random bytes are needed to build the request, and an empty array counts as
            // missing.
            return BeginChangeSessionKeyRandomBytes != null && BeginChangeSessionKeyRandomBytes.Length > 0;
        }

        public override bool SetFromMessage(IMessage msg)
        {
            try
            {
                // Any other reply id is logged and rejected with false, which leaves
                // ReturnChangeSessionKeyBytes unchanged.
                if (msg.Info.Id != ResponseCommandName)  {
                    _log.Error("Received message with id " + msg.Info.Id + ". Expected message id " + ResponseCommandName + ". ");
                    return false;
                }

                ReturnChangeSessionKeyBytes = GetProperty<byte[]>(msg, PropertyNames.Data);
                return true;
            }
            catch (Exception ex)  {
                // Exceptions are logged and rethrown, including the one a null msg raises at
                // msg.Info.
                _log.Error(ex, "Exception thrown attempting to set state object properties.");
                throw;
            }
        }

        private static class PropertyNames
        {
            public static readonly string Data = "data";
        }
    }
}
