/*
 * Carries no data for the disarm-all-areas command, so a request can always be built. A reply
 * succeeds when it is a status message with code ACK, or when it is any non-status message.
 */
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DisarmAllAreas
{
    public class DisarmAllAreasCmdStateObject : CommandStateObject
    {
        #region Public Methods
        public override bool CanBuildRequest()
        {
            return true;
        }

        public override bool SetFromMessage(IMessage msg)
        {
            if (IsStatusMessage(msg))
            {
                StatusMessageCode statusCode = GetStatusMessageCode(msg);
                Log.Info($"Received Status response. Code is {statusCode}");
                return statusCode == StatusMessageCode.ACK;
            }

            return true;
        }
        #endregion
    }
}
