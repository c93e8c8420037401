/*
 * Settings record for one area, counted as present only when it has a non-empty name.
 * SetNotPresent records the given id and sets both times to -1.
 */
namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class AreaInfoPanelData : IHasPresencePanelData
    {
        public int Id { get; set; }
        public int EntryTime { get; set; }
        public int ExitTime { get; set; }
        public string Name { get; set; }
        public string TextWord { get; set; }

        public bool IsPresent => !string.IsNullOrEmpty(Name);

        public void SetNotPresent(int areaId)
        {
            Id = areaId;
            EntryTime = -1;
            ExitTime = -1;
        }
    }
}
