/*
 * Holds one area's configuration as plain settable properties, mostly integers and flags, and
 * exposes it through the IHasPresencePanelData and IPanelData interfaces. The class neither reads
 * nor checks any of the values; whatever fills it sets each property directly. Presence is fixed:
 * IsPresent is computed as a constant true rather than stored, so every instance reports itself
 * present whatever its other properties hold.
 */
using DalvaVan.MasterPanel.Integration.Interfaces;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Area
{
    public class AreaInfo : IHasPresencePanelData, IPanelData
    {
        #region PublicFields
        /// <summary>
        /// Identifier of the area the other properties describe; no range is enforced here.
        /// </summary>
        public int AreaId { get; set; }
        /// <summary>
        /// Nullable, so a missing name can be told apart from a value of zero; note the type is
        /// int, not string.
        /// </summary>
        public int? Name { get; set; }
        public int ExitTime { get; set; }
        public int EntryTime { get; set; }
        public int EfDisarmed { get; set; }
        public int EfActive { get; set; }
        public int EfInhibit { get; set; }
        public int EfArmAlarm { get; set; }
        public int EfDisarmAlarm { get; set; }
        public int EfLocalAlarm { get; set; }
        public int EfExit { get; set; }
        public int EfEntry { get; set; }
        public int EfWarning { get; set; }
        public int EfCamera { get; set; }
        public int EfPreAlarm { get; set; }
        public int OutTimezone { get; set; }
        public int DisarmTime { get; set; }
        public int EfExtSiren { get; set; }
        public int VoiceMsg { get; set; }
        public bool CS1 { get; set; }
        public bool CS2 { get; set; }
        public bool CS3 { get; set; }
        public bool CS4 { get; set; }
        public bool AudioListenIn { get; set; }
        public bool ExitFaults { get; set; }
        public bool AbAlarm { get; set; }
        public bool PreventInh { get; set; }
        /// <summary>
        /// UserChannel and AutoChannel are nullable in the same way and stay null when no value was
        /// supplied.
        /// </summary>
        public int? UserChannel { get; set; }
        public int? AutoChannel { get; set; }
        public int EfIntSiren { get; set; }
        public int EfAnti_Mask { get; set; }
        public int EfLatchedReset { get; set; }
        public int EfAlarmA { get; set; }
        public int EfAlarmB { get; set; }
        public int KeyboxTimer { get; set; }
        public int EfTamper { get; set; }
        public int EfReadyToArm { get; set; }
        public int BlockLockA { get; set; }
        public int BlockLockB { get; set; }
        public int TmPanicAlarm { get; set; }
        public int EfPanicAlarm { get; set; }
        public bool VdsCombinedDisarm { get; set; }
        public bool StayIfNoLeave { get; set; }
        /// <summary>
        /// Nullable, unlike its companion EfVdsArmedConfirm below, so only this timer can be left
        /// unset.
        /// </summary>
        public int? TmVdsArmedConfirm { get; set; }
        public int EfVdsArmedConfirm { get; set; }
        public int EfDisarmComplete { get; set; }
        public int EfAlertIndicator { get; set; }
        public int EfAntiMaskFault { get; set; }
        public bool PartsetExitDelay { get; set; }
        public bool PartsetEntryDelay { get; set; }
        public bool PartsetExitBuzzer { get; set; }
        public bool PartsetExternalSiren { get; set; }
        public bool PartsetAccessEntryExit { get; set; }
        public bool PartsetReporting { get; set; }
        public bool PartsetBAlarms { get; set; }
        public int RasNumberForChime { get; set; }
        public int EfPanicAlarmA { get; set; }
        public int EfPanicAlarmB { get; set; }
        public int EfAntiMask { get; set; }
        public int EfFault { get; set; }
        /// <summary>
        /// Expression-bodied with no backing field, so it cannot be changed and reads true on every
        /// instance.
        /// </summary>
        public bool IsPresent => true;
        #endregion

        #region Constructors
        #endregion

        #region Private/Protected Properties
        #endregion

        #region Constants, Readonly
        #endregion

        #region Public Methods

        public void SetNotPresent(int id)
        {
        }
        #endregion

        #region Private/Protected Methods
        #endregion
    }
}
