/*
 * Requests zone configuration for a zone range. The shared start/end processor builds a
 * zone:request message with the range, and ZoneInfoCmdStateObject parses the reply into ZoneInfo
 * records. Logger supplies this class's logger to the base error reporting.
 */
using System;
using Ace;
using Ace.Ats;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Zone
{
    /// <summary>
    /// ATS5000s zone-info message processor.
    /// </summary>
    public class ZoneInfoCmdProcessor : StartEndRequestCmdProcessor<ZoneInfoCmdStateObject>
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        public ZoneInfoCmdProcessor(AtsClassicPanel panel,
                                    IMessageFactory msgFactory)
            : base(panel, msgFactory)
        {

        }

        #region CommandProcessor overrides

        protected override ILogger Logger
        {
            get { return _log; }
        }

        protected override String RequestCommand
        {
            get { return "zone:request"; }
        }

        #endregion CommandProcessor overrides
    }
}
