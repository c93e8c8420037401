/*
 * Requests RAS status from the classic panel. The class supplies only its logger and the
 * "ras-status:request" command name. Everything else comes from StartEndRequestCmdProcessor, which
 * works with the Starting and Ending range on RASStatusRequestCmdStateObject.
 */
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors.Transaction;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.RASStatus
{
    public class RASStatusRequestCmdProcessor : StartEndRequestCmdProcessor<RASStatusRequestCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        public RASStatusRequestCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }

        protected override ILogger Logger => _log;

        protected override string RequestCommand => "ras-status:request";
    }
}
