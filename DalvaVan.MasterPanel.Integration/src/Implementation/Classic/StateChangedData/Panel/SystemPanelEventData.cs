/*
 * Carries a panel-wide state change event, tagged with the Panel category and holding no
 * identifiers beyond the base reported-time data.
 */
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangedData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.Panel
{
    public class SystemPanelEventData : ReportedTimePanelEventData
    {
        public SystemPanelEventData(string msg) : base(msg)
        {
            
        }

        public override StateChangeCategory Category
        {
            get
            {
                return StateChangeCategory.Panel;
            }
        }
    }
}
