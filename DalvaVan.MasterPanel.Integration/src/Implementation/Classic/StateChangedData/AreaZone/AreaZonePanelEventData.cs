using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangedData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.AreaZone
{
    /// <summary>
    ///     Base Class for AreaZone Change EventData
    /// </summary>
    public class AreaZonePanelEventData : ReportedTimePanelEventData
    {
        public AreaZonePanelEventData(string msg) : base(msg)
        {

        }

        /// <summary>
        /// The <see cref="Interfaces.PanelData.AreaPanelData.Id"/> from the <see cref="AreaZonePanelEventData"/> that occured
        /// </summary>
        public int AreaId { get; set; }

        /// <summary>
        /// The <see cref="Interfaces.PanelData.ZonePanelData.Id"/> from the <see cref="AreaZonePanelEventData"/> that occured
        /// </summary>
        public int ZoneId { get; set; }

        public override StateChangeCategory Category
        {
            get
            {
                return StateChangeCategory.AreaZone;
            }
        }
    }
}
