/*
 * Merges the zone status and extra zone status results into one ZoneStatusListPanelData, pairing
 * rows by ZoneId. A non-null result from BuildEmptyList is returned unchanged, and only the zone
 * status object is checked for it.
 */
using System.Linq;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ExtraZoneStatus;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ZoneStatus;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.DataBuilders
{
    /// <summary>
    ///     Class responsible for the building panel data list from the <see cref="ZoneStatusCmdStateObject"/> and <see cref="ExtraZoneStatusCmdStateObject"/> retrieved items
    /// </summary>
    internal class ZoneStatusListPanelDataBuilder : PanelDataBuilder<ZoneStatusListPanelData, ZoneStatusPanelData, ZoneStatus>
    {
        public static ZoneStatusListPanelData Build(ZoneStatusCmdStateObject zoneStateObject, ExtraZoneStatusCmdStateObject extraStateObject)
        {
            ZoneStatusListPanelData panelData = BuildEmptyList(zoneStateObject);

            if (panelData == null)
            {
                panelData = new ZoneStatusListPanelData();

                // Join is an inner join, so a zone present in only one list is dropped. A ZoneId
                // repeated gives one row per matching pair: two rows for zone 5 on one side and
                // one on the other give two entries. Both RetrievedItems must be non-null, as Join
                // throws on a null source.
                panelData.ListPanelData = zoneStateObject.RetrievedItems.Join(extraStateObject.RetrievedItems, z => z.ZoneId, x => x.ZoneId, (z, x) => new ZoneStatusPanelData()
                {
                    Id = z.ZoneId,
                    Status = z.Status,
                    AlarmReported = z.AlarmReported,
                    CurrentStatus = (Interfaces.ZoneState)z.CurrentState,
                    LatchedStatus = GetLatchedStatus(z),
                    Disabled = x.Disabled,
                    Inhibited =x.Inhibited,
                    SoakTest = x.SoakTest,
                    Changed = x.Changed,
                    AntiMask = x.AntiMask
                }).ToList();
            }

            return panelData;
        }

        /// <summary>
        /// Inhibited is mapped by name and every other value is cast by its number, so the
        /// remaining members of the two LatchedState enums must keep matching values.
        /// </summary>
        private static Interfaces.LatchedState GetLatchedStatus(ZoneStatus zoneStatus)
        {
            if (zoneStatus.LatchedState == CommandProcessors.ZoneStatus.LatchedState.Inhibited)
                return Interfaces.LatchedState.Inhibited;

            return (Interfaces.LatchedState) zoneStatus.LatchedState;
        }
    }
}
