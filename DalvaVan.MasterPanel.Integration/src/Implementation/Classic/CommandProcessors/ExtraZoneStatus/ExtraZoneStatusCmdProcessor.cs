/*
 * Requests extra zone status from the classic panel. The class supplies only its logger and the
 * "extra-zone-status:request" command name. Everything else comes from
 * StartEndRequestCmdProcessor, working with the Starting and Ending range on
 * ExtraZoneStatusCmdStateObject.
 */
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors.Transaction;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ExtraZoneStatus
{
    public class ExtraZoneStatusCmdProcessor : StartEndRequestCmdProcessor<ExtraZoneStatusCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        public ExtraZoneStatusCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }

        protected override ILogger Logger => _log;

        protected override string RequestCommand => "extra-zone-status:request";
    }
}
