/*
 * Holds the area ids for a disarm command. DisarmAreasCmdProcessor builds no request unless
 * CanBuildRequest sees a non-null, non-empty sequence, and it hands each reply to SetFromMessage,
 * which returns true for a status reply only when its code is ACK.
 */
using System.Collections.Generic;
using System.Linq;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DisarmAreas
{
    public class DisarmAreasCmdStateObject : CommandStateObject
    {

        /// <summary>
        /// The area ids to be disarmed
        /// </summary>
        public IEnumerable<int> AreaIds { get; set; }

        public override bool CanBuildRequest()
        {
            return AreaIds != null && AreaIds.Any();
        }

        public override bool SetFromMessage(IMessage msg)
        {
            if (IsStatusMessage(msg))
            {
                var code = GetStatusMessageCode(msg);
                Log.Info($"Received Status response. Code is {code}");
                return code == StatusMessageCode.ACK;
            }
            // Any message that is not a status message counts as success without being examined.
            return true;
        }
    }
}
