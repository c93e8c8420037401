/*
 * Builds the single-record alarm-action:arm-area command, which names every area explicitly as a
 * true or false flag instead of listing ids, and hands each reply to ArmAreasUserCmdStateObject.
 */
using System;
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ArmAreasUser
{
    public class ArmAreasUserCmdProcessor : CommandProcessor<AtsClassicPanel, ArmAreasUserCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string ArmAreasCommand = "alarm-action:arm-area";

        private static class PropertyNames
        {
            public const string AreaPrefix = "area.";
            public const string User = "user";
        }
        public ArmAreasUserCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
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
                // The user property is written at index 0 with a fixed value rather than with one
                // taken from the state object.
                msg.SetProperty(PropertyNames.User, 0, 2 );
                // Every area from 1 to ClassicMasterPanelDevice.MaxArea is cleared first, so an
                // area that is not listed is sent as false rather than left out.
                for (var i = 1; i <= ClassicMasterPanelDevice.MaxArea; i++)
                {
                    msg.SetProperty($"{PropertyNames.AreaPrefix}{i}", 0, false);
                }
                // Listed ids then overwrite their flags: AreaIds {2, 5} leaves area.2 and area.5
                // true and all the rest false. A duplicate id sets the same flag twice, and an id
                // above MaxArea adds a key the clearing loop never created.
                foreach (var areaId in StateObject.AreaIds)
                {
                    msg.SetProperty($"{PropertyNames.AreaPrefix}{areaId}", 0, true);
                }
                return msg;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception thrown building Arm Areas User message.");
            }
            return null;
        }

        protected override bool HandleResponse(IMessage msg)
        {
            return StateObject.SetFromMessage(msg);
        }
    }
}
