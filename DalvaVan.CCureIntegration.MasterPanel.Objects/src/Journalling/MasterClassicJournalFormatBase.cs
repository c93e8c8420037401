/*
 * Holds the journal tag strings for MasterClassic messages; the text format message derives from
 * it, and the log type names it as its format base.
 */
using SoftwareHouse.CrossFire.Common.DataServiceLayer;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling
{
    public class MasterClassicJournalFormatBase : MessageFormatBase
    {

        public const string TAG_TextMessage = "TextMessage";

        public const string TAG_AreaActivity = "AreaActivity";
        public const string TAG_AreaState = "AreaState";
        public const string TAG_ZoneActivity = "ZoneActivity";
        public const string TAG_RASActivity = "RASActivity";
        public const string TAG_OutputActivity = "OutputActivity";
        public const string TAG_PanelActivity = "PanelActivity";
        public const string TAG_DGPActivity = "DGPActivity";

        public const string TAG_ZoneState = "ZoneState";
        public const string TAG_PanelCommState = "CommunicationState";

        /// <summary>
        /// Passed to SetMessageCode by JournalWriter as the message code for every entry it writes.
        /// </summary>
        public const string TAG_MessageCode = "MasterClassicJournal";
    }
}
