/*
 * Matches Interfaces.ZoneState except for that type's Unknown member at -1.
 */
namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ZoneStatus
{
    public enum ZoneState
    {
        Short = 0,
        Open = 1,
        Active = 2,
        Inactive = 3,
        Masked = 4
    }
}
