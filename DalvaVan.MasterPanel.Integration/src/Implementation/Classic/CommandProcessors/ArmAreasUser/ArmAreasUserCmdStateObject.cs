/*
 * Holds the area ids for the per-area arm command. A request needs at least one id. A reply
 * succeeds when it is a non-status message, which is logged by its id, or a status message with
 * code ACK.
 */
using System.Collections.Generic;
using System.Linq;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ArmAreasUser
{
    public class ArmAreasUserCmdStateObject : CommandStateObject
    {
        #region Constructors
        #endregion

        #region Public Methods
        public override bool CanBuildRequest()
        {
            // An empty list is refused as well as null, so the processor never sends a message
            // with every area flag false.
            return AreaIds != null && AreaIds.Any();
        }

        public override bool SetFromMessage(IMessage msg)
        {
            if (IsStatusMessage(msg))
            {
                StatusMessageCode statusCode = GetStatusMessageCode(msg);
                Log.Info($"Received Status response. Code is {statusCode}");
                return statusCode == StatusMessageCode.ACK;
            }

            Log.Info("Received message " + msg.Info.Id);
            return true;
        }
        #endregion

        #region Public Properties

        public IEnumerable<int> AreaIds { get; set; }
        #endregion
    }
}
