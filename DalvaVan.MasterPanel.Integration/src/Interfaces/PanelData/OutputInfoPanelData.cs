/*
 * Describes how one output is configured: its event flag, time zone and inversion settings.
 */
namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class OutputInfoPanelData : IHasPresencePanelData
    {
        public int Id { get; set; }
        public int? EventFlag { get; set; }
        public int TimeZone { get; set; }
        public bool Invert { get; set; }
        public bool InactiveDuringTZ { get; set; }
        /// <summary>
        /// Presence follows EventFlag. SetNotPresent sets it to null, and a null EventFlag assigned
        /// any other way also marks the output as absent.
        /// </summary>
        public bool IsPresent => EventFlag != null;

        public void SetNotPresent(int outputId)
        {
            Id = outputId;
            EventFlag = null;
        }
    }
}
