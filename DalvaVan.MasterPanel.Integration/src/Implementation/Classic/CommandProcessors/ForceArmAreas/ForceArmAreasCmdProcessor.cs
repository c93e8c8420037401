/*
 * Builds the alarm-action:forced-arm-areas command for a chosen list of areas and hands each reply
 * to ForceArmAreasCmdStateObject. The request is refused, returning null, when that state object
 * holds no area ids, and a factory or property failure is logged and also yields null.
 */
using System;
using System.Linq;
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ForceArmAreas
{
    public class ForceArmAreasCmdProcessor : CommandProcessor<AtsClassicPanel, ForceArmAreasCmdStateObject>
    {
        #region Constructors
        public ForceArmAreasCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }
        #endregion

        #region Private/Protected Properties
        protected override ILogger Logger => _log;
        #endregion

        #region Private/Protected Fields
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private static readonly string ForcedArmAreasCmd = "alarm-action:forced-arm-areas";
        private static class PropertyNames
        {
            public const string Area = "area";
        }
        #endregion

        #region Private/Protected Methods
        protected override IMessage GetRequest()
        {
            if (!StateObject.CanBuildRequest())
            {
                Logger.Error("Required properties not set. Cannot build request.");
                return null;
            }

            try
            {
                var msg = MessageFactory.CreateMessage(ForcedArmAreasCmd);
                // Count states how many indexed area entries follow, and entries start at index 1:
                // AreaIds {1, 3, 6} becomes Count 3, with area[1] = 1, area[2] = 3 and area[3] =
                // 6.
                msg.Count = StateObject.AreaIds.Count();
                // Count() and ElementAt re-enumerate AreaIds on each call, so the sequence must
                // give the same items in the same order every time.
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
        #endregion
    }
}
