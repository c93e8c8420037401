using DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangedData;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Zone
{
    /// <summary>
    ///     Base Class for Zone EventData
    /// </summary>
    public class ZonePanelEventData : ReportedTimePanelEventData
    {
        public ZonePanelEventData(string msg) : base(msg)
        {

        }

        /// <summary>
        /// The <see cref="Interfaces.PanelData.ZoneInfoPanelData.Id"/> from the <see cref="ZonePanelEventData"/> that occured
        /// </summary>
        public int ZoneId { get; set; }

        public override StateChangeCategory Category
        {
            get
            {
                return StateChangeCategory.Zone;
            }
        }
    }
}
