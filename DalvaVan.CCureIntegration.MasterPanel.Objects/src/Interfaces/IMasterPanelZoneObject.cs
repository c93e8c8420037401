/*
 * Describes a panel zone as an IObject with a master panel key: ids, name, type and group numbers,
 * test and option flags, latched and current status enums and live status flags.
 */
using System;
using SoftwareHouse.CrossFire.Common.ObjectDefinitions;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Interfaces
{
    public interface IMasterPanelZoneObject : IObject, IHasMasterPanelObjectKey
    {
      Guid GUID {get; set;}
      int PartitionID {get; set;}
      int PanelId {get; set;}
      int ZoneId {get; set;}
      string Name {get; set;}
      int ZoneType {get; set;}
      int AlarmGroup {get; set;}
      /// <summary>
      /// A string, not a collection; its format is not fixed by this interface.
      /// </summary>
      string AssignedAreas {get; set;}
      int TestType {get; set;}
      bool WalkTestExcluded {get; set;}
      bool DisableInhibit {get; set;}
      bool SoakTestSetting {get; set;}
      bool UserWalkTest {get; set;}
      bool AntiMaskSetting {get; set;}
      bool PerimeterZone {get; set;}
      bool TamperWhenArmed {get; set;}
      ZoneLatchedState LatchedStatus {get; set;}
      CurrentZoneState CurrentStatus {get; set;}
      bool AlarmReported {get; set;}
      bool Disabled {get; set;}
      bool Inhibited {get; set;}
      bool SoakTest {get; set;}
      bool Changed {get; set;}
      bool AntiMask {get; set;}
      /// <summary>
      /// The only get-only member, so ZoneState cannot be set through this interface.
      /// </summary>
      ZoneState ZoneState { get; }
    }
}
