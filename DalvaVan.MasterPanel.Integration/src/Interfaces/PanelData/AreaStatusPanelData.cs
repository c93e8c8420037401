/*
 * Carries the alarm, zone, timing and arming flags of one area, along with its numeric state.
 */
namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class AreaStatusPanelData : IHasPresencePanelData
    {
        public int Id { get; set; }
        public bool Alarms { get; set; }
        public bool ActiveZones { get; set; }
        public bool InhibitedZones { get; set; }
        public bool ExitTimes { get; set; }
        public bool EntryTimes { get; set; }
        public bool LocalAlarms { get; set; }
        public bool ConsoleWarning { get; set; }
        public bool Armed { get; set; }
        public int AreaState { get; set; }
        /// <summary>
        /// This is fixed at true, and SetNotPresent leaves every property unchanged, so an area
        /// status is always reported as present.
        /// </summary>
        public bool IsPresent => true;

        public void SetNotPresent(int areaId)
        {
        }
    }
}
