/*
 * Builds RASInfoListPanelData from a RAS request command state, turning each retrieved RAS record
 * into a RASInfoPanelData that carries its keypad, card, alarm-group, lockout and chime settings.
 * Like the other list builders, it first tries BuildEmptyList, which yields placeholder entries
 * when the state holds no retrieved items. Records are mapped only when that call returns null.
 */
using System.Linq;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.RAS;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.DataBuilders
{
    class RASInfoListPanelDataBuilder : PanelDataBuilder<RASInfoListPanelData, RASInfoPanelData, RASInfo>
    {
        public static RASInfoListPanelData Build(RASRequestCmdStateObject rasInfoCmdState)
        {
            var result = BuildEmptyList(rasInfoCmdState);

            // Null here means retrieved items exist; an empty collection yields an empty list
            // rather than placeholders.
            if (result == null)
            {
                result = new RASInfoListPanelData();

                // Every property but two keeps the record's own name: Id comes from RasId and
                // PolledSetting from Polled, so a search by matching names misses those two.
                // ToList runs the projection once, at build time.
                result.ListPanelData = rasInfoCmdState.RetrievedItems.Select(
                    r => new RASInfoPanelData
                    {
                        Id = r.RasId,
                        AlarmGroup = r.AlarmGroup,
                        MenuAlarmGroup = r.MenuAlarmGroup,
                        EfDoor = r.EfDoor,
                        OutputController = r.OutputController,
                        LCDKeypad = r.LCDKeypad,
                        RestrictLocal = r.RestrictLocal,
                        Reset = r.Reset,
                        EEBuzzer = r.EEBuzzer,
                        AlarmCodes = r.AlarmCodes,
                        Toggle = r.Toggle,
                        TimedLockout = r.TimedLockout,
                        Enter = r.Enter,
                        Card3 = r.Card3,
                        RestrictArm = r.RestrictArm,
                        CodeAndCard = r.CodeAndCard,
                        Restricted = r.Restricted,
                        DisplayShunted = r.DisplayShunted,
                        OneKey = r.OneKey,
                        CardAutoDisarm = r.CardAutoDisarm,
                        CardAlways = r.CardAlways,
                        ATS1151_56RAS = r.ATS1151_56RAS,
                        CardAndPinDisarm = r.CardAndPinDisarm,
                        CardAndPinAlways = r.CardAndPinAlways,
                        EnterUnlocksScreenSaver = r.EnterUnlocksScreenSaver,
                        DisableRASLEDs = r.DisableRASLEDs,
                        PolledSetting = r.Polled,
                        ACPOAreaIndex = r.ACPOAreaIndex,
                        TamperEventFlag = r.TamperEventFlag,
                        Chime = r.Chime,
                        WrongBadgeTimedLockout = r.WrongBadgeTimedLockout,
                        NoAccessIfArmed = r.NoAccessIfArmed,
                        EventActivatesChime = r.EventActivatesChime,
                    }).ToList();
            }

            return result;
        }
    }
}
