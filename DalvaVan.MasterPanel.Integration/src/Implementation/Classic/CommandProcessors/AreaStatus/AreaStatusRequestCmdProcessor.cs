/*
 * Sends "area-status:request" through StartEndRequestCmdProcessor, parameterised with the state
 * object that parses the reply. This class supplies only the command name and its own logger.
 */
using Ace;
using Ace.Ats;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.AreaStatus
{
    public class AreaStatusRequestCmdProcessor : StartEndRequestCmdProcessor<AreaStatusRequestCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        public AreaStatusRequestCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }

        protected override ILogger Logger => _log;

        protected override string RequestCommand => "area-status:request";
    }
}
