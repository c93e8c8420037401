/*
 * Builds the device.getConnect login request from the state object's PIN and requested rights,
 * sending each right as its own true or false property. Any non-null reply is treated as a
 * successful login.
 */
using Ace;
using Ace.Ats;
using NLog;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors.Login
{
    public class LoginCmdProcessor : CommandProcessor<AtsAdvancedPanel, LoginCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string LoginRequestCommand = "device.getConnect";

        public LoginCmdProcessor(AtsAdvancedPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }

        protected override ILogger Logger
        {
            get { return _log; }
        }

        protected override IMessage GetRequest()
        {
            // Without a PIN and at least one right, no request is built and null is returned.
            if (!StateObject.CanBuildRequest()) {
                Logger.Error("Required properties UserPIN/RequestedRights not set. Cannot build request.");
                return null;
            }

            // Unlike the other request builders here, this method has no try/catch, so an
            // exception from the factory or from SetProperty reaches the caller.
            var msg = MessageFactory.CreateMessage(LoginRequestCommand);
            // The literal has the same value as PropertyNames.UserPIN.
            msg.SetProperty("UserPIN", 0, StateObject.UserPIN);
            // Each flag is masked out of RequestedRights. For Upload | Monitor (value 9), only the
            // upload and monitor properties are true.
            msg.SetProperty(PropertyNames.Rights.Upload, 0, (StateObject.RequestedRights & UserRights.Upload) != UserRights.None);
            msg.SetProperty(PropertyNames.Rights.Download, 0, (StateObject.RequestedRights & UserRights.Download) != UserRights.None);
            msg.SetProperty(PropertyNames.Rights.Control,  0, (StateObject.RequestedRights & UserRights.Control)  != UserRights.None);
            msg.SetProperty(PropertyNames.Rights.Monitor,  0, (StateObject.RequestedRights & UserRights.Monitor)  != UserRights.None);
            // Diagnostics maps to the DIAG property and LogView maps to LOGREAD, so the names
            // differ between UserRights and PropertyNames.
            msg.SetProperty(PropertyNames.Rights.Diagnostic,  0, (StateObject.RequestedRights & UserRights.Diagnostics)  != UserRights.None);
            msg.SetProperty(PropertyNames.Rights.LogRead,  0, (StateObject.RequestedRights & UserRights.LogView)  != UserRights.None);
            return msg;
        }

        protected override bool HandleResponse(IMessage response)
        {
            return StateObject.SetFromMessage(response);
        }

        private static class PropertyNames
        {
            public static readonly string UserPIN = "UserPIN";
            public static class Rights
            {
                public static readonly string Upload = "userAction_UPLOAD";
                public static readonly string Download = "userAction_DOWNLOAD";
                public static readonly string Control = "userAction_CTRL";
                public static readonly string Monitor = "userAction_MONITOR";
                public static readonly string Diagnostic = "userAction_DIAG";
                public static readonly string LogRead = "userAction_LOGREAD";
             }
        }
    }
}
