using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangedData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Area
{
    /// <summary>
    ///     Base Class for Area Change EventData
    /// </summary>
    public class AreaPanelEventData : ReportedTimePanelEventData
    {
        public AreaPanelEventData(string msg) : base(msg)
        {

        }

        /// <summary>
        /// The <see cref="Interfaces.PanelData.AreaPanelData.Id"/> from the <see cref="AreaPanelEventData"/> that occured
        /// </summary>
        public int AreaId { get; set; }

        public override StateChangeCategory Category
        {
            get
            {
                return StateChangeCategory.Area;
            }
        }
    }
}
