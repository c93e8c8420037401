/*
 * Unknown is -1, so the default value 0 means Standard, not Unknown.
 */
using DalvaVan.MasterPanel.Integration.Interfaces;

namespace DalvaVan.MasterPanel.Integration.Interfaces
{
    public enum DGPType
    {
        Unknown = -1,
        Standard = 0,
        FourDoor = 1,
        FourLift = 2,
        Wireless = 3,
        PointId = 4,
        Advanced = 5,
        Bank = 6,
        AdvancedWireless = 7
    }
}
