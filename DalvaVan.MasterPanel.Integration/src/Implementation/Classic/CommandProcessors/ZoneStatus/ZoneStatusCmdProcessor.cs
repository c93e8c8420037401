/*
 * Requests live status for a zone range. The shared start/end processor sends zone-status:request
 * with the range, and ZoneStatusCmdStateObject turns the reply into one ZoneStatus per zone.
 * Logger hands this class's logger to the base error reporting.
 */
using System;
using Ace;
using Ace.Ats;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ZoneStatus
{
    /// <summary>
    /// ATS5000 zone status message processor.
    /// </summary>
    public class ZoneStatusCmdProcessor : StartEndRequestCmdProcessor<ZoneStatusCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        public ZoneStatusCmdProcessor(AtsClassicPanel panel,
                                      IMessageFactory msgFactory)
            : base(panel, msgFactory)
        {

        }

        #region CommandProcessor overrides

        protected override String RequestCommand
        {
            get { return "zone-status:request"; }
        }

        protected override ILogger Logger
        {
            get { return _log; }
        }

        #endregion CommandProcessor overrides
    }
}
