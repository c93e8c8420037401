using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangedData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.RAS
{
    /// <summary>
    ///     Base Class for RAS EventData
    /// </summary>
    public class RASPanelEventData : ReportedTimePanelEventData
    {
        public RASPanelEventData(string msg) : base(msg)
        {

        }

        /// <summary>
        /// The <see cref="Interfaces.PanelData.RemoteAccessStationPanelData.RASId"/> from the <see cref="RASPanelEventData"/> that occured
        /// </summary>
        public int RASId { get; set; }

        public override StateChangeCategory Category
        {
            get
            {
                return StateChangeCategory.RAS;
            }
        }
    }

    public class RASUserPanelEventData : RASPanelEventData
    {
        public RASUserPanelEventData(string msg) : base(msg)
        {

        }

        /// <summary>
        /// The user id from the <see cref="RASUserPanelEventData"/> that occured
        /// </summary>
        public int UserId { get; set; }
    }
}
