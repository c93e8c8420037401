/*
 * Carries the flags of one zone from an extra-zone-status:response. ExtraZoneStatusCmdStateObject
 * fills it, counting ZoneId up from the first zone in the message.
 */
namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ExtraZoneStatus
{
    public class ExtraZoneStatusInfo
    {
        public int ZoneId { get; set; }

        public bool Disabled { get; set; }

        public bool Inhibited { get; set; }

        public bool SoakTest { get; set; }

        public bool Changed { get; set; }

        public bool AntiMask { get; set; }

    }
}
