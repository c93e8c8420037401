using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangedData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Output
{
    /// <summary>
    ///     Base Class for Output Change EventData
    /// </summary>
    public class OutputPanelEventData : ReportedTimePanelEventData
    {
        public OutputPanelEventData(string msg) : base(msg)
        {

        }

        /// <summary>
        /// The output id from the <see cref="OutputPanelEventData"/> that occured
        /// </summary>
        public int OutputId { get; set; }

        public override StateChangeCategory Category
        {
            get
            {
                return StateChangeCategory.Output;
            }
        }
    }
}
