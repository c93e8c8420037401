/*
 * Settings record for a single RAS, holding group numbers, option flags and optional indexes. It
 * counts as present only while both alarm group fields differ from -1. SetNotPresent stores the
 * given id and writes -1 into both of those fields.
 */
namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class RASInfoPanelData : IHasPresencePanelData
    {
        public int Id { get; set; }
        public int AlarmGroup { get; set; }
        public int MenuAlarmGroup { get; set; }
        public int EfDoor { get; set; }
        /// <summary>
        /// This is nullable, so it can hold no value at all, which is distinct from zero;
        /// ACPOAreaIndex works the same way.
        /// </summary>
        public int? OutputController { get; set; }
        public bool LCDKeypad { get; set; }
        public bool RestrictLocal { get; set; }
        public bool Reset { get; set; }
        public bool EEBuzzer { get; set; }
        public bool AlarmCodes { get; set; }
        public bool Toggle { get; set; }
        public bool TimedLockout { get; set; }
        public bool Enter { get; set; }
        public bool Card3 { get; set; }
        public bool RestrictArm { get; set; }
        public bool CodeAndCard { get; set; }
        public bool Restricted { get; set; }
        public bool DisplayShunted { get; set; }
        public bool OneKey { get; set; }
        public bool CardAutoDisarm { get; set; }
        public bool CardAlways { get; set; }
        public bool ATS1151_56RAS { get; set; }
        public bool CardAndPinDisarm { get; set; }
        public bool CardAndPinAlways { get; set; }
        public bool EnterUnlocksScreenSaver { get; set; }
        public bool DisableRASLEDs { get; set; }
        public bool PolledSetting { get; set; }
        public int? ACPOAreaIndex { get; set; }
        public int TamperEventFlag { get; set; }
        public bool Chime { get; set; }
        public bool WrongBadgeTimedLockout { get; set; }
        public bool NoAccessIfArmed { get; set; }
        public int EventActivatesChime { get; set; }

        /// <summary>
        /// Example: AlarmGroup 3 with MenuAlarmGroup -1 reports not present. A single -1 in either
        /// field is enough to make the record absent.
        /// </summary>
        public bool IsPresent => AlarmGroup != -1 && MenuAlarmGroup != -1;

        public void SetNotPresent(int id)
        {
            Id = id;
            AlarmGroup = -1;
            MenuAlarmGroup = -1;
        }
    }
}
