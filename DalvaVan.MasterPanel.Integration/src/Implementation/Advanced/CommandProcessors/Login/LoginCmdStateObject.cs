/*
 * Holds the login inputs and the success check; building the request needs a PIN and at least one
 * right.
 */
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.Login
{
    public class LoginCmdStateObject : CommandStateObject
    {
        // in
        public string UserPIN { get; set; }
        // in
        public UserRights RequestedRights { get; set; }

        public override bool CanBuildRequest()  {
            return UserPIN != null && !string.IsNullOrEmpty(UserPIN) && RequestedRights != UserRights.None;
        }

        public override bool SetFromMessage(IMessage msg)  {
            // The reply id is not checked, so any non-null message counts as success.
            return msg != null;  // response to device.getConnect contains no data.
        }
    }
}
