/*
 * Shared request logic for range commands. GetRequest checks the state object's range, then
 * creates the derived class's RequestCommand message with the starting and ending values at index
 * 0; it returns null if the check fails or building throws. HandleResponse passes the reply
 * straight to the state object's SetFromMessage, which decides success and fills any results.
 */
using System;
using Ace;
using Ace.Ats;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors
{
    /// <summary>
    /// Base class.
    /// </summary>
    /// <typeparam name="StateObjectT"></typeparam>
    public abstract class StartEndRequestCmdProcessor<StateObjectT> : MessageProcessors.CommandProcessors.CommandProcessor<AtsClassicPanel, StateObjectT>
        where StateObjectT : StartEndCommandStateObject, new()
    {
        private static class PropertyNames
        {
            public const String Start = "starting";
            public const String End = "ending";
        }        

        protected StartEndRequestCmdProcessor(AtsClassicPanel panel,
                                              IMessageFactory msgFactory)
            : base(panel, msgFactory)
        { }


        /// <summary>
        /// Message id that each derived processor supplies, such as the zone or zone-status
        /// request.
        /// </summary>
        protected abstract String RequestCommand { get; }

        protected override Ace.IMessage GetRequest()
        {
            // The range rules live in StartEndCommandStateObject.CanBuildRequest.
            if (!StateObject.CanBuildRequest())
            {
                Logger.Error("Required properties Start/End were not set. Cannot build request.");
                return null;
            }

            try
            {
                IMessage req = MessageFactory.CreateMessage(RequestCommand);

                req.SetProperty(PropertyNames.Start, 0, StateObject.Starting);
                req.SetProperty(PropertyNames.End, 0, StateObject.Ending);

                return req;
            }
            catch(Exception e)
            {
                Logger.Error(e, "Exception thrown building StartEnd message.");
            }

            return null;
        }

        protected override Boolean HandleResponse(IMessage msg)
        {
            // Exceptions from SetFromMessage are not caught here and reach the caller.
            return StateObject.SetFromMessage(msg);
        }
    }
}
