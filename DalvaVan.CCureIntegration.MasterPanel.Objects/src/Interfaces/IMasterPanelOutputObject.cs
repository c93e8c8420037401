/*
 * Describes a panel output as an IObject with a master panel key: ids, name, event flag, time zone
 * and four boolean flags, all readable and writable.
 */
using System;
using SoftwareHouse.CrossFire.Common.ObjectDefinitions;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Interfaces
{
    public interface IMasterPanelOutputObject : IObject, IHasMasterPanelObjectKey
    {
      Guid GUID {get; set;}
      int PartitionID {get; set;}
      int PanelId {get; set;}
      int OutputId {get; set;}
      string Name {get; set;}
      int EventFlag {get; set;}
      int TimeZone {get; set;}
      bool Invert {get; set;}
      bool InactiveDuringTZ {get; set;}
      bool Inverted {get; set;}
      bool Active {get; set;}
    }
}
