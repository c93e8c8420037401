/*
 * Requests output configuration records from the classic panel. The class supplies only its logger
 * and the "output:request" command name. All other behaviour comes from
 * StartEndRequestCmdProcessor, paired with OutputRequestCmdStateObject and its Starting and Ending
 * range.
 */
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors.Transaction;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Output
{
    public class OutputRequestCmdProcessor : StartEndRequestCmdProcessor<OutputRequestCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        public OutputRequestCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }

        protected override ILogger Logger => _log;

        protected override string RequestCommand => "output:request";
    }
}
