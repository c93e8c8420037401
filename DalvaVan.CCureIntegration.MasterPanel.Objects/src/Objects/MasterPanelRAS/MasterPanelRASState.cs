/*
 * Names six RAS states as a data contract enum numbered 0 to 5; Unknown, 0, is the default, and
 * EnumMember serializes them by name.
 */
using System.Runtime.Serialization;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Objects.MasterPanelRAS
{
    [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
    public enum MasterPanelRASState : int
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
        TamperInhibited
    }
}
