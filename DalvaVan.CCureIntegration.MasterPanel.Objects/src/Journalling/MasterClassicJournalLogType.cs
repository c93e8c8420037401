/*
 * Registers the MasterClassic journal log type, tying it to MasterClassicJournalFormatBase and to
 * the Resources class for its resource name.
 */
using DalvaVan.CCureIntegration.MasterPanel.Objects.Properties;
using SoftwareHouse.CrossFire.Common.Shared;
using System;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling
{
    public class MasterClassicJournalLogType : JournalLogTypeBase
    {
        public override Type FormatBaseType => typeof(MasterClassicJournalFormatBase);

        public override string Name => "MasterClassic";

        public override string ResourceName
        {
            get
            {
                // This is the full type name of Resources, not a resource key.
                return typeof(Resources).FullName;
            }
        }
    }
}
