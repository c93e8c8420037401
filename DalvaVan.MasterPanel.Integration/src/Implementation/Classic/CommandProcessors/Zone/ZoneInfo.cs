/*
 * Holds one zone's configuration, set field by field by ZoneInfoCmdStateObject from a zone:record
 * reply; the nullable integers keep any null that the parser's nullable reads return.
 */
using System.Collections.Generic;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Zone
{
    public class ZoneInfo
    {
        public int ZoneId { get; set; }
        public int? ZoneType { get; set; }

        /// <summary>
        /// Only one of AlarmGroup and AssignedAreas is filled, chosen by ZoneType; both stay null
        /// when ZoneType is null.
        /// </summary>
        public int? AlarmGroup { get; set; }
        public List<int> AssignedAreas { get; set; } 

        public ZoneTestType TestType { get; set; }

        public bool WalkTestExcluded { get; set; }
        public bool PrintUnseals { get; set; }

        /// <summary>
        /// The parser fills this with four entries, text-word.1 to text-word.4 paired with
        /// text-var.1 to text-var.4, in order.
        /// </summary>
        public TextWordVar[] TextWordVars { get; set; }

        /// <summary>
        /// Sixteen entries; index 0 holds event-flag.1.
        /// </summary>
        public bool[] EventFlags { get; set; }

        public int ProgrammableEvent { get; set; }
        public int CommsMessage { get; set; }
        /// <summary>
        /// Four entries; index 0 holds cs.1.
        /// </summary>
        public bool[] ReportToCSFlags { get; set; }

        public bool AudioListenIn { get; set; }

        public bool EngResetForAlarms { get; set; }
        public bool EngResetTamper { get; set; }
        public bool DisableInhibit { get; set; }
        public int VoiceMsg { get; set; }
        public int? Channel { get; set; }
        public bool SoakTest { get; set; }
        public bool Frequent { get; set; }

        /// <summary>
        /// Six entries; index 0 holds internal.2 and index 5 holds internal.7.
        /// </summary>
        public bool[] InternalFlags { get; set; }

        public bool DoubleKnock { get; set; }
        public bool UserWalkTest { get; set; }
        public bool AntiMask { get; set; }
        public bool PerimeterZone { get; set; }
        public bool Chime { get; set; }
        public bool SwingerShutdown { get; set; }
        public bool CrossZoning { get; set; }

        public struct TextWordVar
        {
            public int? TextWord;
            public int? TextVar;
        }
    }
} 
