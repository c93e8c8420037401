/*
 * Describes an area on a panel as an IObject with a master panel key: its ids, name, entry and
 * exit times, an AreaState value and a set of boolean flags, all readable and writable.
 */
using System;
using SoftwareHouse.CrossFire.Common.ObjectDefinitions;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Interfaces
{
    public interface IMasterPanelAreaObject : IObject, IHasMasterPanelObjectKey
    {
        Guid GUID { get; set; }
        int PartitionID { get; set; }
        int PanelId { get; set; }
        int AreaId { get; set; }
        string Name { get; set; }
        int EntryTime { get; set; }
        int ExitTime { get; set; }
        /// <summary>
        /// The default of MasterPanelAreaState is Disarmed, 0.
        /// </summary>
        MasterPanelAreaState AreaState { get; set; }
        bool Alarms { get; set; }
        bool ActiveZones { get; set; }
        bool InhibitedZones { get; set; }
        bool ExitTimes { get; set; }
        bool EntryTimes { get; set; }
        bool LocalAlarms { get; set; }
        bool ConsoleWarning { get; set; }
        bool Armed { get; set; }
    }
}
