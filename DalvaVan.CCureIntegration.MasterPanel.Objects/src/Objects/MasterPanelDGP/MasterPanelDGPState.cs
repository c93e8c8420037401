/*
 * Names nine DGP states as a data contract enum numbered 0 to 8, with Unknown at 0 as the default
 * and the issue states from SirenMonitorFail to BatteryIssue last.
 */
using System.Runtime.Serialization;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Objects.MasterPanelDGP
{
    [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
    public enum MasterPanelDGPState : int
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Offline,
        [EnumMember]
        Online,
        [EnumMember]
        Tamper,
        [EnumMember]
        Inhibited,
        [EnumMember]
        TamperInhibited,
        [EnumMember]
        SirenMonitorFail,
        [EnumMember]
        PowerIssue,
        [EnumMember]
        BatteryIssue
    }
}
