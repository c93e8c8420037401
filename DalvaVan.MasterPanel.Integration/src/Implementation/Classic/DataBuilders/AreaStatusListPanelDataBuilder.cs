/*
 * Maps the area status records of a status request command state onto AreaStatusPanelData entries,
 * one per record, with the fields copied across unchanged. If nothing was retrieved, the
 * placeholder list from BuildEmptyList is returned instead.
 */
using System.Linq;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.AreaStatus;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.DataBuilders
{
    class AreaStatusListPanelDataBuilder : PanelDataBuilder<AreaStatusListPanelData, AreaStatusPanelData, AreaStatus>
    {
        public static AreaStatusListPanelData Build(AreaStatusRequestCmdStateObject areaStateObject)
        {
            var result = BuildEmptyList(areaStateObject);

            // This branch is only reached with a null result, which BuildEmptyList gives when
            // retrieved items exist. ToList runs the projection now rather than deferring it.
            if (result == null)
            {
                result = new AreaStatusListPanelData();

                result.ListPanelData = areaStateObject.RetrievedItems.Select(a => new AreaStatusPanelData
                {
                    Id = a.AreaId,
                    Alarms = a.Alarms,
                    ActiveZones = a.ActiveZones,
                    InhibitedZones = a.InhibitedZones,
                    ExitTimes = a.ExitTimes,
                    EntryTimes = a.EntryTimes,
                    LocalAlarms = a.LocalAlarms,
                    ConsoleWarning = a.ConsoleWarning,
                    Armed = a.Armed
                }).ToList();
            }

            return result;
        }
    }
}
