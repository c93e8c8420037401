using System;
using System.Linq;
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;


namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DisarmAreas
{
    public class DisarmAreasCmdProcessor : CommandProcessor<AtsClassicPanel, DisarmAreasCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string DisarmAreasCommand = "alarm-action:disarm-areas";
        #region PropertyNames
        /// <summary>
        /// The name of the individual message properties
        /// </summary>
        private static class PropertyNames
        {
            public static readonly string AreaId = "area";
        }
        #endregion

        public DisarmAreasCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }

        protected override ILogger Logger => _log;

        /// <summary>
        /// Used by the base class to get the request to send to the panel.
        /// </summary>
        /// <returns></returns>
        protected override IMessage GetRequest()
        {
            if (!StateObject.CanBuildRequest())
            {
                Logger.Error("Required property AreaIds not set. Cannot build request.");
                return null;
            }

            try
            {
                var request = MessageFactory.CreateMessage(DisarmAreasCommand);
                request.Count = StateObject.AreaIds.Count();

                for (var i = 0; i < StateObject.AreaIds.Count(); i++)
                {
                    request.SetProperty(PropertyNames.AreaId, i + 1, StateObject.AreaIds.ElementAt(i));
                }

                return request;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception thrown building DisarmAreas message.");
            }
            return null;
        }

        /// <summary>
        /// Used by the base class to determine if a response is expected and to handle it.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool HandleResponse(IMessage msg)
        {
            return StateObject.SetFromMessage(msg);
        }
    }
}
