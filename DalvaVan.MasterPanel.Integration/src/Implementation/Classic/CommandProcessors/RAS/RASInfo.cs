using System;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.RAS
{
    public class RASInfo
    {
        /// <summary>
        /// RasId
        /// </summary>
        public int RasId { get; set; }

        /// <summary>
        /// Alarm Group Id
        /// </summary>
        public int AlarmGroup { get; set; }

        /// <summary>
        /// Menu Alarm Group Id
        /// </summary>
        public int MenuAlarmGroup { get; set; }

        /// <summary>
        /// Ef Door Id
        /// </summary>
        public int EfDoor { get; set; }

        /// <summary>
        /// Output Id
        /// </summary>
        public int? OutputController { get; set; }

        /// <summary>
        /// Is LCD Keypad
        /// </summary>
        public bool LCDKeypad { get; set; }

        /// <summary>
        /// Restrict Local
        /// </summary>
        public bool RestrictLocal { get; set; }

        /// <summary>
        /// Reset
        /// </summary>
        public bool Reset{ get; set; }

        /// <summary>
        /// Erroneous Entry Buzzer
        /// </summary>
        public bool EEBuzzer{ get; set; }

        /// <summary>
        /// Alarm Codes
        /// </summary>
        public bool AlarmCodes { get; set; }

        /// <summary>
        /// Toggle
        /// </summary>
        public bool Toggle { get; set; }

        /// <summary>
        /// Timed Lockout
        /// </summary>
        public bool TimedLockout { get; set; }

        /// <summary>
        /// Enter
        /// </summary>
        public bool Enter { get; set; }

        /// <summary>
        /// Card 3
        /// </summary>
        public bool Card3 { get; set; }

        /// <summary>
        /// Restrict Arm
        /// </summary>
        public bool RestrictArm { get; set; }

        /// <summary>
        /// Code And Card
        /// </summary>
        public bool CodeAndCard { get; set; }

        /// <summary>
        /// Restricted
        /// </summary>
        public bool Restricted { get; set; }

        /// <summary>
        /// Display Shunted
        /// </summary>
        public bool DisplayShunted { get; set; }

        /// <summary>
        /// OneKey
        /// </summary>
        public bool OneKey { get; set; }

        /// <summary>
        /// CardAutoDisarm
        /// </summary>
        public bool CardAutoDisarm { get; set; }

        /// <summary>
        /// Card Always
        /// </summary>
        public bool CardAlways { get; set; }

        /// <summary>
        /// ATS1151_56RAS
        /// </summary>
        public bool ATS1151_56RAS { get; set; }

        /// <summary>
        /// Card And Pin Disarm
        /// </summary>
        public bool CardAndPinDisarm { get; set; }

        /// <summary>
        /// Card And Pin Always
        /// </summary>
        public bool CardAndPinAlways { get; set; }

        /// <summary>
        /// Enter Unlocks Screen Saver
        /// </summary>
        public bool EnterUnlocksScreenSaver { get; set; }

        /// <summary>
        /// Led Disabled
        /// </summary>
        public bool DisableRASLEDs { get; set; }

        /// <summary>
        /// Polled
        /// </summary>
        public bool Polled { get; set; }

        /// <summary>
        /// Acpo Area Index
        /// </summary>
        public int? ACPOAreaIndex { get; set; }

        /// <summary>
        /// Tamper EventFlag
        /// </summary>
        public int TamperEventFlag { get; set; }

        /// <summary>
        /// Chime
        /// </summary>
        public bool Chime { get; set; }

        /// <summary>
        /// Wrong Badge Timed Lockout
        /// </summary>
        public bool WrongBadgeTimedLockout { get; set; }

        /// <summary>
        /// No Access If Armed
        /// </summary>
        public bool NoAccessIfArmed { get; set; }

        /// <summary>
        /// Chime EventFlag
        /// </summary>
        public int EventActivatesChime { get; set; }

    }

}
