using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangedData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.AreaUser
{
    /// <summary>
    ///     Base Class for AreaUser Change EventData
    /// </summary>
    public class AreaUserPanelEventData : ReportedTimePanelEventData
    {
        public AreaUserPanelEventData(string msg) : base(msg)
        {

        }

        /// <summary>
        /// The <see cref="Interfaces.PanelData.AreaPanelData.Id"/> from the <see cref="AreaUserPanelEventData"/> that occured
        /// </summary>
        public int AreaId { get; set; }

        /// <summary>
        /// The <see cref="Interfaces.PanelData.AreaUserPanelData.Id"/> from the <see cref="AreaUserPanelEventData"/> that occured
        /// </summary>
        public int UserId { get; set; }

        public override StateChangeCategory Category
        {
            get
            {
                return StateChangeCategory.AreaUser;
            }
        }
    }
}
