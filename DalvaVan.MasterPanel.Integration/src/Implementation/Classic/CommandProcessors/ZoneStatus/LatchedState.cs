/*
 * Has no member for 0 or 6, while Interfaces.LatchedState uses 6 for Inhibited.
 */
namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.ZoneStatus
{
    public enum LatchedState
    {
        Tamper = 1,
        InAlarm = 2,
        Inactive = 3,
        NightHoldup = 4,
        LocalAlarm = 5,
        Inhibited = 7
    }
}
