using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangedData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.DGP
{
    /// <summary>
    ///     Base Class for DGP EventData
    /// </summary>
    public class DGPPanelEventData : ReportedTimePanelEventData
    {
        public DGPPanelEventData(string msg) : base(msg)
        {

        }

        /// <summary>
        /// The <see cref="DGPId"/> from the <see cref="DGPPanelEventData"/> that occured
        /// </summary>
        public int DGPId { get; set; }

        public override StateChangeCategory Category
        {
            get
            {
                return StateChangeCategory.DGP;
            }
        }
    }

    public abstract class DGPPanelUserEventData : DGPPanelEventData
    {

        protected DGPPanelUserEventData(string msg) : base(msg)
        {
        }

        /// <summary>
        /// The <see cref="Interfaces.PanelData.DGPUserPanelData.Id"/> from the <see cref="DGPPanelUserEventData"/> that occured
        /// </summary>
        public int UserId { get; set; }
    }

}
