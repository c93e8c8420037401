/*
 * Has the same values as the classic ZoneTestType; None (0) is the default.
 */
namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public enum ZoneTestType
    {
        None = 0,
        Access = 1,
        AccessArm = 2,
        Arm = 3,
        Disarm13 = 4,
        DisarmPre = 5,
        Frequently = 6,
    }
}
