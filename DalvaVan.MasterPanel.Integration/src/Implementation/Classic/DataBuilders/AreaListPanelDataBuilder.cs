/*
 * Turns the area records of an area request command state into a list of AreaInfoPanelData,
 * looking each area's name up as English text. When no items were retrieved, the inherited
 * placeholder list is returned instead.
 */
using System.Linq;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Area;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.TextProvider;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.DataBuilders
{
    class AreaListPanelDataBuilder : PanelDataBuilder<AreaInfoListPanelData, AreaInfoPanelData, AreaInfo>
    {
        public static AreaInfoListPanelData Build(AreaRequestCmdStateObject areaStateObject, TextProvider.TextProvider textProvider)
        {
            var result = BuildEmptyList(areaStateObject);

            // A null result from BuildEmptyList means items were retrieved, so only then is the
            // real list built.
            if (result == null)
            {
                result = new AreaInfoListPanelData();

                result.ListPanelData = areaStateObject.RetrievedItems.Select(a =>
                {
                    // Name and TextWord both hold the same English lookup of the name's value.
                    // When a record has no name, both stay null and the text provider is not
                    // called.
                    var areaInfoPanelData = new AreaInfoPanelData
                    {
                        Id = a.AreaId,
                        EntryTime = a.EntryTime,
                        ExitTime = a.ExitTime,
                        Name = a.Name == null ? null : textProvider.GetWord(a.Name.Value, "en"),
                        TextWord = a.Name == null ? null : textProvider.GetWord(a.Name.Value, "en"),
                    };

                    return areaInfoPanelData;
                }).ToList();
            }

            return result;

        }
    }
}
