/*
 * Describes a DGP on a panel as an IObject with a master panel key: ids, name, a DGPType, numeric
 * settings and a block of boolean status flags, every member readable and writable.
 */
using System;
using SoftwareHouse.CrossFire.Common.ObjectDefinitions;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Interfaces
{
    public interface IMasterPanelDGPObject : IObject, IHasMasterPanelObjectKey
    {
        Guid GUID { get; set; }
        int PartitionID { get; set; }
        int PanelId { get; set; }
        int DGPId { get; set; }
        string Name { get; set; }
        /// <summary>
        /// The property shares its name with the DGPType enum; Poll and Polled below are separate
        /// flags.
        /// </summary>
        DGPType DGPType { get; set; }
        bool Poll { get; set; }
        int AcpoArea { get; set; }
        int EfBatteryTest { get; set; }
        int TestType { get; set; }
        bool Polled { get; set; }
        bool Offline { get; set; }
        bool Inhibited { get; set; }
        bool TamperInhibited { get; set; }
        bool BatteryMissing { get; set; }
        bool BatteryTest { get; set; }
        bool LowBattery { get; set; }
        bool MainsFail { get; set; }
        bool BatteryTestFail { get; set; }
        bool FuseFail { get; set; }
        bool SirenFail { get; set; }
        bool Tamper { get; set; }
        bool DipSw5 { get; set; }
        bool ClockedOutput { get; set; }
    }
}
