/*
 * Turns the zone records retrieved by a zone-info command into a ZoneInfoListPanelData, copying
 * each zone's fields one to one and resolving its text words through a TextProvider.
 * BuildEmptyList is consulted first; when it returns a list, that list is returned unchanged and
 * no zones are mapped.
 */
using System.Linq;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Zone;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.TextProvider;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using ZoneTestType = DalvaVan.MasterPanel.Integration.Interfaces.PanelData.ZoneTestType;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.DataBuilders
{

    /// <summary>
    ///     Class responsible for the building panel data list from the <see cref="ZoneInfoCmdStateObject"/> retrieved items
    /// </summary>
    internal class ZoneInfoListPanelDataBuilder : PanelDataBuilder<ZoneInfoListPanelData, 
        ZoneInfoPanelData, ZoneInfo>
    {
        public static ZoneInfoListPanelData Build(ZoneInfoCmdStateObject zoneInfoCmdState, TextProvider.TextProvider textProvider)
        {
            ZoneInfoListPanelData panelData = BuildEmptyList(zoneInfoCmdState);

            if (panelData == null)
            {
                panelData = new ZoneInfoListPanelData();

                // If RetrievedItems is null the list property stays null rather than empty, and a
                // zone with null TextWordVars gets a null array. A TextVar of 0 becomes null. A
                // TextWord with a value becomes text: word id 850 is read from the panel, while
                // 131 is read from the word table. TestType is cast by number, so both
                // ZoneTestType enums must keep matching values.
                panelData.ListPanelData = zoneInfoCmdState.RetrievedItems?.Select(z => new ZoneInfoPanelData()
                {
                    Id = z.ZoneId,
                    ZoneType = z.ZoneType,
                    AlarmGroup = z.AlarmGroup,
                    AssignedAreas = z.AssignedAreas,
                    TestType = (ZoneTestType) z.TestType,
                    WalkTestExcluded = z.WalkTestExcluded,
                    PrintUnseals = z.PrintUnseals,
                    TextWordVars = z.TextWordVars?.Select(t => new ZoneInfoPanelData.TextWordVar()
                    {
                        TextVar = t.TextVar == 0 ? null : t.TextVar,
                        TextWord = t.TextWord.HasValue ? textProvider.GetWord(t.TextWord.Value) : null
                    }).ToArray(),
                    EventFlags = z.EventFlags,
                    ProgrammableEvent = z.ProgrammableEvent,
                    CommsMessage = z.CommsMessage,
                    ReportToCSFlags = z.ReportToCSFlags,
                    AudioListenIn = z.AudioListenIn,
                    EngResetForAlarms = z.EngResetForAlarms,
                    EngResetTamper = z.EngResetTamper,
                    DisableInhibit = z.DisableInhibit,
                    VoiceMsg = z.VoiceMsg,
                    Channel = z.Channel,
                    SoakTest = z.SoakTest,
                    Frequent = z.Frequent,
                    InternalFlags = z.InternalFlags,
                    DoubleKnock = z.DoubleKnock,
                    UserWalkTest = z.UserWalkTest,
                    AntiMask = z.AntiMask,
                    PerimeterZone = z.PerimeterZone,
                    Chime = z.Chime,
                    SwingerShutdown = z.SwingerShutdown,
                    CrossZoning = z.CrossZoning
                }).ToList();
            }

            return panelData;
        }
    }
}
