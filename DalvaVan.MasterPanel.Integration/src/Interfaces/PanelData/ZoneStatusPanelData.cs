/*
 * Live status record for one zone. It is present only while Status differs from -1 and neither
 * state enum is Unknown, which are exactly the values SetNotPresent writes.
 */
namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class ZoneStatusPanelData : IHasPresencePanelData
    {
        public int Id { get; set; }
        public int Status { get; set; }
        public LatchedState LatchedStatus { get; set; }
        public ZoneState CurrentStatus { get; set; }
        public bool AlarmReported { get; set; }
        public bool Disabled { get; set; }
        public bool Inhibited { get; set; }
        public bool SoakTest { get; set; }
        public bool Changed { get; set; }
        public bool AntiMask { get; set; }
        /// <summary>
        /// Any one marker is enough: Status 0 with CurrentStatus Unknown still reports not present.
        /// </summary>
        public bool IsPresent => Status != -1 &&
                                 LatchedStatus != LatchedState.Unknown &&
                                 CurrentStatus != ZoneState.Unknown;

        public void SetNotPresent(int id)
        {
            Id = id;
            Status = -1;
            LatchedStatus = LatchedState.Unknown;
            CurrentStatus = ZoneState.Unknown;
        }
    }
}
