/*
 * Describes how one DGP is configured: its type, polling, area and battery test value.
 */
namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class DGPInfoPanelData : IHasPresencePanelData
    {
        public int Id { get; set; }
        public DGPType DGPType { get; set; }
        public bool Poll { get; set; }
        public int? AcpoArea { get; set; }
        public int EfBatteryTest { get; set; }
        /// <summary>
        /// Presence comes from DGPType: SetNotPresent stores the id and sets the type to Unknown,
        /// which makes IsPresent false.
        /// </summary>
        public bool IsPresent => DGPType != DGPType.Unknown;

        public void SetNotPresent(int dgpId)
        {
            Id = dgpId;
            DGPType = DGPType.Unknown;
        }
    }
}
