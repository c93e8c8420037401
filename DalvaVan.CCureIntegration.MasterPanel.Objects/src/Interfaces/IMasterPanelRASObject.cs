/*
 * Describes a RAS on a panel as an IObject with a master panel key: ids, name, alarm group and
 * controller settings, then keypad option flags followed by status flags.
 */
using System;
using SoftwareHouse.CrossFire.Common.ObjectDefinitions;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Interfaces
{
    public interface IMasterPanelRASObject : IObject, IHasMasterPanelObjectKey
    {
      Guid GUID {get; set;}
      int PartitionID {get; set;}
      int PanelId {get; set;}
      int RASId {get; set;}
      string Name {get; set;}
      int AlarmGroup {get; set;}
      int MenuAlarmGroup {get; set;}
      int EfDoor {get; set;}
      int OutputController {get; set;}
      bool LCDKeypad {get; set;}
      bool RestrictLocal {get; set;}
      bool ResetSetting {get; set;}
      bool EEBuzzer {get; set;}
      bool AlarmCodes {get; set;}
      bool Toggle {get; set;}
      bool TimedLockout {get; set;}
      bool Polled {get; set;}
      bool Offline {get; set;}
      /// <summary>
      /// Tamper, Inhibited and TamperInhibited here share names with members of
      /// MasterPanelRASState.
      /// </summary>
      bool Tamper {get; set;}
      bool Inhibited {get; set;}
      bool TamperInhibited {get; set;}
    }
}
