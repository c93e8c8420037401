/*
 * Builds the panel command that arms a chosen set of areas and hands each reply to
 * ArmAreasCmdStateObject. GetRequest refuses to build when the state object has no area ids;
 * otherwise it writes one indexed area property per id.
 */
using System;
using System.Linq;
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ArmAreas
{
    public class ArmAreasCmdProcessor : CommandProcessor<AtsClassicPanel, ArmAreasCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        private static readonly string ArmAreasCommand = "alarm-action:arm-areas";

        public ArmAreasCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }

        protected override ILogger Logger => _log;

        protected override IMessage GetRequest()
        {
            if (!StateObject.CanBuildRequest())
            {
                Logger.Error("Required properties not set. Cannot build request.");
                return null;
            }

            try
            {
                var msg = MessageFactory.CreateMessage(ArmAreasCommand);
                // Count tells the message how many indexed entries follow, and indices start at 1:
                // AreaIds {4, 7} gives Count 2, with area[1] = 4 and area[2] = 7.
                msg.Count = StateObject.AreaIds.Count();
                // Count() and ElementAt walk AreaIds again on each call, so the sequence must
                // yield the same items every time it is enumerated.
                for (var i = 0; i < StateObject.AreaIds.Count(); i++)
                {
                    msg.SetProperty(PropertyNames.Area, i + 1, StateObject.AreaIds.ElementAt(i));
                }
                return msg;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception thrown building Arm Areas message.");
            }

            return null;
        }

        protected override bool HandleResponse(IMessage msg)
        {
            return StateObject.SetFromMessage(msg);
        }

        private static class PropertyNames
        {
            public const string Area = "area";
        }
    }
}
