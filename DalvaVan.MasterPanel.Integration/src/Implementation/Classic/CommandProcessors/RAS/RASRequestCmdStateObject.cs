/*
 * Parses RAS configuration replies into RASInfo items and chooses the parse path from the
 * requested range. When Starting equals Ending, it expects a ras:record and reads every field
 * without an index. For a range, it expects an array:response. MaxRAS is the limit for both ends.
 * PropertyNames maps each RASInfo property to its message key, and several keys differ from the
 * property names, so the map decides what is read. Errors are logged and rethrown, and an
 * unexpected message id gives false.
 */
using System;
using System.Collections.Generic;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors.Transaction;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.RAS
{
    public class RASRequestCmdStateObject : StartEndWithItemsCommandStateObject<RASInfo>
    {
        #region PropertyNames
        /// <summary>
        /// The keys are message property names. Changing one changes which field is read; for
        /// example, ATS1151_56RAS reads "3-led", DisplayShunted reads "display" and CodeAndCard
        /// reads "c-and-c".
        /// </summary>
        private static class PropertyNames
        {
            public static readonly string RasId = "ras";
            public static readonly string AlarmGroup = "alarm-group";
            public static readonly string MenuAlarmGroup = "menu-alarm-group";
            public static readonly string EfDoor = "ef-door";
            public static readonly string OutputController = "output";
            public static readonly string LCDKeypad = "lcd-keypad";
            public static readonly string RestrictLocal = "restrict-local";
            public static readonly string Reset = "reset";
            public static readonly string EEBuzzer = "ee-buzzer";
            public static readonly string AlarmCodes = "alarm-codes";
            public static readonly string Toggle = "toggle";
            public static readonly string TimedLockout = "timed-lockout";
            public static readonly string Enter = "enter";
            public static readonly string Card3 = "card-3";
            public static readonly string RestrictArm = "restrict-arm";
            public static readonly string CodeAndCard = "c-and-c";
            public static readonly string Restricted = "restricted";
            public static readonly string DisplayShunted = "display";
            public static readonly string OneKey = "one-key";
            public static readonly string CardAutoDisarm = "card-auto";
            public static readonly string CardAlways = "card-always";
            public static readonly string ATS1151_56RAS = "3-led";
            public static readonly string CardAndPinDisarm = "card-and-pin-disarm";
            public static readonly string CardAndPinAlways = "card-and-pin-always";
            public static readonly string EnterUnlocksScreenSaver = "enter-unlock-ss";
            public static readonly string DisableRASLEDs = "no-status-led";
            public static readonly string Polled = "poll";
            public static readonly string ACPOAreaIndex = "acpo-area";
            public static readonly string TamperEventFlag = "ef-code-tamper";
            public static readonly string Chime = "chime";
            public static readonly string WrongBadgeTimedLockout = "timed-lockout-wrong-badges";
            public static readonly string NoAccessIfArmed = "no-access-if-armed";
            public static readonly string EventActivatesChime = "ef-chime";
        }
        #endregion

        /// <summary>
        /// This reply id is accepted when a range of RAS records was requested.
        /// </summary>
        private static readonly string MultiResponseMessage = "array:response";
        /// <summary>
        /// This reply id is accepted only when Starting equals Ending.
        /// </summary>
        private static readonly string SingleAreaResponseMessage = "ras:record";
        /// <summary>
        /// Set the state object properties from the response IMessage
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override bool SetFromMessage(IMessage response)
        {
            // The range picks the path. Starting 3 with Ending 3 goes to SetSingleRAS, and
            // Starting 3 with Ending 5 goes to SetMultipleRAS.
            if (Ending != Starting) return SetMultipleRAS(response);

            return SetSingleRAS(response);
        }

        private bool SetSingleRAS(IMessage response)
        {
            try
            {
                // A status reply is judged by its code: ACK gives true, and any other code gives
                // false.
                if (IsStatusMessage(response))
                {
                    var code = GetStatusMessageCode(response);
                    Log.Info($"Received Status response. Code is {code}");
                    return GetStatusMessageCode(response) == StatusMessageCode.ACK;
                }

                // Only ras:record is accepted here; any other id is logged and rejected with
                // false.
                if (response.Info.Id != SingleAreaResponseMessage)
                {
                    Log.Info("Received unexpected response message " + response.Info.Id + ".");
                    return false;
                }

                // The RAS id is taken from the record itself, not from Starting.
                var rasId = GetProperty<int>(response, PropertyNames.RasId);
                Log.Info($"Processing ras:record for RAS Id {rasId}");

                // The list is replaced with exactly one item, so any earlier result is discarded.
                RetrievedItems = new List<RASInfo>
                {
                    new RASInfo
                    {
                        // Every field here is read with no index, because a single record
                        // describes one RAS. OutputController and ACPOAreaIndex use
                        // GetIntOrNullableProperty and may be null, matching int? on RASInfo. If
                        // any read fails, the whole record is abandoned through the catch below.
                        RasId = rasId,
                        AlarmGroup = GetProperty<int>(response, PropertyNames.AlarmGroup),
                        MenuAlarmGroup = GetProperty<int>(response, PropertyNames.MenuAlarmGroup),
                        EfDoor = GetProperty<int>(response, PropertyNames.EfDoor),
                        OutputController = GetIntOrNullableProperty(response, PropertyNames.OutputController),
                        LCDKeypad = GetProperty<bool>(response, PropertyNames.LCDKeypad),
                        RestrictLocal = GetProperty<bool>(response, PropertyNames.RestrictLocal),
                        Reset = GetProperty<bool>(response, PropertyNames.Reset),
                        EEBuzzer = GetProperty<bool>(response, PropertyNames.EEBuzzer),
                        AlarmCodes = GetProperty<bool>(response, PropertyNames.AlarmCodes),
                        Toggle = GetProperty<bool>(response, PropertyNames.Toggle),
                        TimedLockout = GetProperty<bool>(response, PropertyNames.TimedLockout),
                        Enter = GetProperty<bool>(response, PropertyNames.Enter),
                        Card3 = GetProperty<bool>(response, PropertyNames.Card3),
                        RestrictArm = GetProperty<bool>(response, PropertyNames.RestrictArm),
                        CodeAndCard = GetProperty<bool>(response, PropertyNames.CodeAndCard),
                        Restricted = GetProperty<bool>(response, PropertyNames.Restricted),
                        DisplayShunted = GetProperty<bool>(response, PropertyNames.DisplayShunted),
                        OneKey = GetProperty<bool>(response, PropertyNames.OneKey),
                        CardAutoDisarm = GetProperty<bool>(response, PropertyNames.CardAutoDisarm),
                        CardAlways = GetProperty<bool>(response, PropertyNames.CardAlways),
                        ATS1151_56RAS = GetProperty<bool>(response, PropertyNames.ATS1151_56RAS),
                        CardAndPinDisarm = GetProperty<bool>(response, PropertyNames.CardAndPinDisarm),
                        CardAndPinAlways = GetProperty<bool>(response, PropertyNames.CardAndPinAlways),
                        EnterUnlocksScreenSaver = GetProperty<bool>(response, PropertyNames.EnterUnlocksScreenSaver),
                        DisableRASLEDs = GetProperty<bool>(response, PropertyNames.DisableRASLEDs),
                        Polled = GetProperty<bool>(response, PropertyNames.Polled),
                        ACPOAreaIndex = GetIntOrNullableProperty(response, PropertyNames.ACPOAreaIndex),
                        TamperEventFlag = GetProperty<int>(response, PropertyNames.TamperEventFlag),
                        Chime = GetProperty<bool>(response, PropertyNames.Chime),
                        WrongBadgeTimedLockout = GetProperty<bool>(response, PropertyNames.WrongBadgeTimedLockout),
                        NoAccessIfArmed = GetProperty<bool>(response, PropertyNames.NoAccessIfArmed),
                        EventActivatesChime = GetProperty<int>(response, PropertyNames.EventActivatesChime),
                    }
                };
                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown with throw; so that the caller receives the
                // original stack trace.
                Log.Error(ex, "Exception thrown attempting to retrieve properties from response message.");
                throw;
            }
        }

        /// <summary>
        /// Handles the range case. The id check sits outside the try, so a mismatched id returns
        /// false without being logged.
        /// </summary>
        private bool SetMultipleRAS(IMessage response)
        {
            if (response.Info.Id != MultiResponseMessage)
                return false;

            try
            {
                foreach (string s in response.Info.Attributes)
                {
                    Console.WriteLine(s);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Errors while walking the attributes are logged and then rethrown.
                Log.Error(ex, "Exception thrown attempting to retrieve properties from response message.");
                throw;
            }
        }

        /// <summary>
        /// Max starting RAS index
        /// </summary>
        protected override int MaxStarting => ClassicMasterPanelDevice.MaxRAS;

        /// <summary>
        /// Max ending RAS index
        /// </summary>
        protected override int MaxEnding => ClassicMasterPanelDevice.MaxRAS;
    }
}
