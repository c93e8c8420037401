/*
 * Requests RAS configuration from the classic panel. The class supplies only its logger and the
 * "ras:request" command name. Everything else comes from StartEndRequestCmdProcessor, paired with
 * RASRequestCmdStateObject.
 */
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors.Transaction;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.RAS
{
    public class RASRequestCmdProcessor : StartEndRequestCmdProcessor<RASRequestCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        public RASRequestCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }

        protected override ILogger Logger => _log;

        protected override string RequestCommand => "ras:request";
    }
}
