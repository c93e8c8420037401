/*
 * Settings record for one zone. Several flags are held in bool arrays and exposed through named
 * read-only properties that index fixed positions. Presence depends only on ZoneType having a
 * value, which SetNotPresent clears. AssignedAreasString renders the assigned area list separated
 * by commas.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class ZoneInfoPanelData : IHasPresencePanelData
    {
        public struct TextWordVar
        {
            public string TextWord;
            public int? TextVar;
        }

        public int Id { get; set; }
        public int? ZoneType { get; set; }
        public int? AlarmGroup { get; set; }
        public List<int> AssignedAreas { get; set; }
        public ZoneTestType TestType { get; set; }
        public bool WalkTestExcluded { get; set; }
        public bool PrintUnseals { get; set; }
        public TextWordVar[] TextWordVars { get; set; }
        /// <summary>
        /// The named properties below read fixed positions up to index 15, so this array needs at
        /// least 16 entries before they are read. A null or shorter array makes those properties
        /// throw.
        /// </summary>
        public bool[] EventFlags { get; set; }
        public int ProgrammableEvent { get; set; }
        public int CommsMessage { get; set; }
        /// <summary>
        /// Four properties read indexes 0 to 3 of this array, so it needs at least four entries
        /// before they are used.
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
        /// Six properties read indexes 0 to 5 of this array, so it needs at least six entries
        /// before they are used.
        /// </summary>
        public bool[] InternalFlags { get; set; }
        public bool DoubleKnock { get; set; }
        public bool UserWalkTest { get; set; }
        public bool AntiMask { get; set; }
        public bool PerimeterZone { get; set; }
        public bool Chime { get; set; }
        public bool SwingerShutdown { get; set; }
        public bool CrossZoning { get; set; }

        // InternalFlags
        public bool MultiBreakSecTamperAlarmed => InternalFlags[0];
        public bool TamperWhenArmed => InternalFlags[1];
        public bool ConfirmationAlarm => InternalFlags[2];
        public bool EE_InExitTime => InternalFlags[3];
        public bool SectorDisabled => InternalFlags[4];
        public bool AlarmInSoak => InternalFlags[5];

        // EventFlags
        public bool CameraFlag => EventFlags[0];
        /// <summary>
        /// Indexes 1 to 6 and 8 to 10 of EventFlags have no named property.
        /// </summary>
        public bool TwentyFourHrAlarm => EventFlags[7];
        public bool ZoneEventFlag => EventFlags[11];
        public bool InternalSiren => EventFlags[12];
        public bool KeypadBuzzer => EventFlags[13];
        public bool ExternalSiren => EventFlags[14];
        public bool AllEvents24Hour => EventFlags[15];

        // ReportToCSFlags
        public bool ReportToCS1 => ReportToCSFlags[0];
        public bool ReportToCS2 => ReportToCSFlags[1];
        public bool ReportToCS3 => ReportToCSFlags[2];
        public bool ReportToCS4 => ReportToCSFlags[3];

        public bool IsPresent => ZoneType.HasValue;

        public void SetNotPresent(int id)
        {
            Id = id;
            ZoneType = null;
        }

        /// <summary>
        /// Example: areas 1, 4 and 7 give "1,4,7". An empty list gives an empty string, and a null
        /// list gives null.
        /// </summary>
        public string AssignedAreasString => AssignedAreas == null ? null : string.Join(",", AssignedAreas);
    }
}
