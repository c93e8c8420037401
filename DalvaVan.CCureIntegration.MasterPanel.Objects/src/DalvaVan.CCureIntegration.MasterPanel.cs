/*
 * Defines the data contract enums for panel communication, monitoring and online state, panel
 * type, area state, DGP type and zone states. EnumMember makes the serializer write member names,
 * so renaming a member breaks exchange with peers using the old name, while reordering unnumbered
 * members changes their integer values.
 */
using System.Runtime.Serialization;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects
{
  [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
  public enum CommState
  {
    /// <summary>
    /// Numbering starts at 1, so Offline is 2 up to Synchronizing at 5, and default(CommState), 0,
    /// matches no member.
    /// </summary>
    [EnumMember]
    Unknown = 1,
    [EnumMember]
    Offline,
    [EnumMember]
    Failed,
    [EnumMember]
    Normal,
    [EnumMember]
    Synchronizing
  }
  [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
  public enum CurrentZoneState
  {
    /// <summary>
    /// Unnumbered, so Short is 0 and is the value of an unset field; Unknown is 5.
    /// </summary>
    [EnumMember]
    Short,
    [EnumMember]
    Open,
    [EnumMember]
    Active,
    [EnumMember]
    Inactive,
    [EnumMember]
    Masked,
    [EnumMember]
    Unknown
  }
  [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
  public enum DGPType
  {
    /// <summary>
    /// Unknown is -1, so an unset DGPType field reads as Standard, 0.
    /// </summary>
    [EnumMember]
    Unknown = -1,
    [EnumMember]
    Standard = 0,
    [EnumMember]
    FourDoor = 1,
    [EnumMember]
    FourLift = 2,
    [EnumMember]
    Wireless = 3,
    [EnumMember]
    PointId = 4,
    [EnumMember]
    Advanced = 5,
    [EnumMember]
    Bank = 6,
    [EnumMember]
    AdvancedWireless = 7
  }
  [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
  public enum MasterPanelAreaState
  {
    [EnumMember]
    Disarmed,
    [EnumMember]
    InExit,
    [EnumMember]
    InEntry,
    [EnumMember]
    Armed,
    [EnumMember]
    PartArmed,
    [EnumMember]
    InAlarm,
    [EnumMember]
    Unknown,
    /// <summary>
    /// ExitFault is 7, after Unknown at 6; an unset field reads as Disarmed, 0.
    /// </summary>
    [EnumMember]
    ExitFault
  }
  [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
  public enum MasterPanelType
  {
    /// <summary>
    /// The only member is 1, so default(MasterPanelType), 0, is unnamed.
    /// </summary>
    [EnumMember]
    Classic = 1
  }
  [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
  public enum MonitorState
  {
    [EnumMember]
    Unknown,
    [EnumMember]
    Disabled,
    [EnumMember]
    Online,
    [EnumMember]
    Synchronizing,
    [EnumMember]
    Offline,
    [EnumMember]
    Failed
  }
  [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
  public enum OnlineState
  {
    [EnumMember]
    Offline,
    [EnumMember]
    Online
  }
  [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
  public enum ZoneLatchedState
  {
    [EnumMember]
    Unknown,
    [EnumMember]
    Tamper,
    [EnumMember]
    InAlarm,
    [EnumMember]
    Inactive,
    [EnumMember]
    NightHoldup,
    [EnumMember]
    LocalAlarm,
    [EnumMember]
    Inhibited
  }
  [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
  public enum ZoneState
  {
    [EnumMember]
    Unknown,
    [EnumMember]
    Tamper,
    [EnumMember]
    InAlarm,
    [EnumMember]
    Inactive,
    [EnumMember]
    NightHoldup,
    [EnumMember]
    LocalAlarm,
    [EnumMember]
    Inhibited,
    /// <summary>
    /// Values 0 to 6 match ZoneLatchedState name for name; Disabled, 7, exists only here.
    /// </summary>
    [EnumMember]
    Disabled
  }
  [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects")]
  public enum ZoneSupervisionState
  {
    [EnumMember]
    Unknown,
    [EnumMember]
    Normal,
    [EnumMember]
    ShortSupervision,
    [EnumMember]
    InputFault,
    [EnumMember]
    InputMask,
    [EnumMember]
    MaskTrouble
  }
}
