/*
 * Runs the first half of a session key change with the panel. Prepare derives the current key from
 * the state object's Password and EncryptionMode through the master key provider, sets it on
 * Panel, and draws 16 random bytes. GetRequest sends those bytes as begin.changeSessionKey.
 * HandleResponse lets the state object read the panel's reply, then joins half a key from each
 * side into NewSessionKeyBytes. The new key is only stored here; it is never set on Panel in this
 * class.
 */
using System;
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.Encryption;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.BeginChangeSessionKey
{
    public class BeginChangeSessionKeyCmdProcessor : CommandProcessor<AtsAdvancedPanel, BeginChangeSessionKeyCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string BeginChangeSessionCmd = "begin.changeSessionKey";
        private readonly IMasterKeyProvider _masterKeyProvider;

        public BeginChangeSessionKeyCmdProcessor(AtsAdvancedPanel panel, IMessageFactory msgFactory, IMasterKeyProvider masterKeyProvider) : base(panel, msgFactory)
        {
            _masterKeyProvider = masterKeyProvider;
        }

        protected override ILogger Logger
        {
            get { return _log; }
        }

        
        protected override void Prepare()  {
            base.Prepare();

            var currentKeyBytes = _masterKeyProvider.GetKeyData(StateObject.Password, StateObject.EncryptionMode);
            Panel.SetEncryptionKey(currentKeyBytes);
            // The 16 bytes stay on the state object for two reasons: CanBuildRequest checks that
            // they exist, and HandleResponse reuses their first half for the new key.
            StateObject.BeginChangeSessionKeyRandomBytes = EncryptionUtils.GetRandomBytes(16);
        }

        protected override IMessage GetRequest()
        {
            if (!StateObject.CanBuildRequest())  {
                Logger.Error("Required property BeginChangeSessionKeyRandomBytes was not set. Cannot build BeginChangeSessionKeyCommand.");
                return null;
            }

            try {
                var msg = MessageFactory.CreateMessage(BeginChangeSessionCmd);
                msg.SetProperty(PropertyNames.Data, 0, StateObject.BeginChangeSessionKeyRandomBytes);
                return msg;
            }
            catch (Exception ex) {
                Logger.Error(ex, "Exception thrown attempting to build BeginChangesession command");
            }

            return null;
        }

        protected override bool HandleResponse(IMessage responseMsg)
        {
            try {
                // A reply with the wrong id makes SetFromMessage return false, so no key is built.
                // Example with Aes128: keySize is 16, so bytes 0-7 of our random bytes fill the
                // first 8 bytes of the new 16-byte key and bytes 0-7 of the panel's bytes fill the
                // last 8.
                if (StateObject.SetFromMessage(responseMsg))  {
                    var keySize = EncryptionUtils.GetEncryptionKeySize(StateObject.EncryptionMode);
                    // partition new key into two arrays
                    var newKeyBits = new byte[keySize];
                    Buffer.BlockCopy(StateObject.BeginChangeSessionKeyRandomBytes, 0, newKeyBits, 0, keySize/2);
                    Buffer.BlockCopy(StateObject.ReturnChangeSessionKeyBytes, 0, newKeyBits, keySize/2, keySize/2);
                    StateObject.NewSessionKeyBytes = newKeyBits;
                    return true;
                }
                return false;
            }
            catch (Exception ex) {
                // The error is logged and then rethrown, so the caller still sees the failure.
                _log.Error(ex);
                throw;
            }
        }

        private static class PropertyNames
        {
            public static readonly string Data = "data";
        }
    }
}
