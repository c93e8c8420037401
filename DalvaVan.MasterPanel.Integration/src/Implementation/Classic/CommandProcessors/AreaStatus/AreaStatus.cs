/*
 * One area's status flags, as built per area by AreaStatusRequestCmdStateObject from an
 * area-status:response.
 */
namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.AreaStatus
{
    public class AreaStatus
    {
        public int AreaId { get; set; }
        public bool Alarms { get; set; }
        public bool ActiveZones { get; set; }
        public bool InhibitedZones { get; set; }
        public bool ExitTimes { get; set; }
        public bool EntryTimes { get; set; }
        public bool LocalAlarms { get; set; }
        public bool ConsoleWarning { get; set; }
        public bool Armed { get; set; }
    }
}
