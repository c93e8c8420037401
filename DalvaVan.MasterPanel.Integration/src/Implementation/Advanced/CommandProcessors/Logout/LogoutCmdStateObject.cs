/*
 * Logout state with no inputs; SetFromMessage reports success for any non-null reply.
 */
using System;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.Logout
{
    public class LogoutCmdStateObject : CommandStateObject
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        public override bool SetFromMessage(IMessage msg)
        {
            try
            {
                // There is no id check and no property read, and a null reply gives false without
                // throwing.
                return msg != null;
            }
            catch (Exception ex) {
                _log.Error(ex, "Exception thrown attempting to set the state object properties");
                throw;
            }
        }
    }
}
