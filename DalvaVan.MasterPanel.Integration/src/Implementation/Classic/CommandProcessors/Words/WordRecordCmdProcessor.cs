/*
 * Requests word records from the classic panel. The class supplies only its logger and the
 * "word:request" command name. Everything else comes from StartEndRequestCmdProcessor, paired with
 * WordRecordCmdStateObject and its Starting and Ending range.
 */
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors.Transaction;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Words
{
    public class WordRecordCmdProcessor : StartEndRequestCmdProcessor<WordRecordCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        public WordRecordCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }

        protected override ILogger Logger => _log;

        protected override string RequestCommand => "word:request";
    }
}
