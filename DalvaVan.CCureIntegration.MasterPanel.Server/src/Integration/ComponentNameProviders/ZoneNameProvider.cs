/*
 * Default zone naming, registered in DevicesModule as the "Default" fallback. It builds a name
 * from the zone's text words and variables, or from its id when there are none.
 */
using System.Linq;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.ComponentNameProviders
{
    public class ZoneNameProvider : IZoneNameProvider
    {
        public string GetZoneName(Objects.MasterPanel panel, ZoneInfoPanelData zone)
        {
            // Fallback name: id 7 gives "Zone #7". It is kept when the list is null or every entry
            // has an empty word.
            var name = $"Zone #{zone.Id}";

            if (zone.TextWordVars != null)
            {
                // Entries with an empty word are skipped, and each remaining one becomes its word
                // plus its trimmed variable. For example, (Front, 3) and (Door, null) give "Front
                // 3 Door ", with a trailing space.
                var text = string.Join(" ", zone.TextWordVars
                    .Where(t => !string.IsNullOrEmpty(t.TextWord))
                    .Select(t => $"{t.TextWord} {t.TextVar?.ToString().Trim()}"));

                if (!string.IsNullOrEmpty(text))
                {
                    name = text;
                }
            }

            return name;
        }
    }
}
