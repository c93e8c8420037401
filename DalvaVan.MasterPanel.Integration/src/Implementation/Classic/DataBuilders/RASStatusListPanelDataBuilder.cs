/*
 * Maps a RAS status request command state onto RASStatusListPanelData, with one RASStatusPanelData
 * per retrieved record carrying its polled, offline, tamper and inhibit flags. When no items were
 * retrieved, BuildEmptyList's placeholder entries are returned instead.
 */
using System.Linq;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.RASStatus;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.DataBuilders
{
    class RASStatusListPanelDataBuilder : PanelDataBuilder<RASStatusListPanelData, RASStatusPanelData, RASStatus>
    {
        public static RASStatusListPanelData Build(RASStatusRequestCmdStateObject rasInfoCmdState)
        {
            var result = BuildEmptyList(rasInfoCmdState);

            // Real entries are built only after BuildEmptyList returns null, which it does when
            // the retrieved item collection is present.
            if (result == null)
            {
                result = new RASStatusListPanelData();

                result.ListPanelData = rasInfoCmdState.RetrievedItems.Select(
                    r => new RASStatusPanelData
                    {
                        Id = r.RasId,
                        Polled = r.Polled,
                        Offline = r.Offline,
                        Tamper = r.Tamper,
                        Inhibited = r.Inhibited,
                        TamperInhibited = r.TamperInhibited
                    }).ToList();
            }

            return result;
        }
    }
}
