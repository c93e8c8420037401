/*
 * Shared panel contracts: status enums with Unknown members, list and presence variants of
 * IPanelData, event delegates, and IMasterPanelDevice. Each IMasterPanelDevice call reports
 * success as a bool, and its events deliver connection changes, sync data and entity updates.
 */
using System;
using System.Collections.Generic;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;

namespace DalvaVan.MasterPanel.Integration.Interfaces
{
    public enum ConnectionStatus
    {
        Connected,
        Disconnected,
    }

    /// <summary>
    /// Unlike the classic LatchedState, Unknown is 0 and Inhibited is 6.
    /// </summary>
    public enum LatchedState
    {
        Unknown = 0,
        Tamper = 1,
        InAlarm = 2,
        Inactive = 3,
        NightHoldup = 4,
        LocalAlarm = 5,
        Inhibited = 6,
    }

    public enum ZoneState
    {
        /// <summary>
        /// Unknown is -1, so default(ZoneState) is Short, not Unknown.
        /// </summary>
        Unknown = -1,
        Short = 0,
        Open = 1,
        Active = 2,
        Inactive = 3,
        Masked = 4,
    }
    
    public interface IListPanelData<T> : IPanelData where T : IPanelData
    {
        /// <summary>
        /// The list is settable, so a holder may replace the whole collection.
        /// </summary>
        List<T> ListPanelData { get; set; }
    }

    public delegate void ExceptionReceived(Exception x);
    public delegate void CommsChannelError(object exceptionObject, bool isTerminating);
    public delegate void ConnectionStatusChanged(ConnectionStatus status);
    public delegate void ManagerStatusChanged(string status);
    public delegate void SyncDataAvailable(IPanelData panelData);
    public delegate void PanelEntityUpdated(IUpdatedPanelEntity updatedPanelEntity);

    public interface IHasPresencePanelData : IPanelData
    {
        bool IsPresent { get; }
        /// <summary>
        /// SetNotPresent takes an id, and the interface has no setter for IsPresent.
        /// </summary>
        void SetNotPresent(int id);
    }

    public interface IMasterPanelDevice
    {
        /// <summary>
        /// pingSettings is optional and defaults to null.
        /// </summary>
        bool Init(MasterPanelCommSettings commSettings, MasterPanelPingSettings pingSettings = null);
        bool Start();
        bool Stop();
        /// <summary>
        /// time is nullable, so the signature accepts null.
        /// </summary>
        bool SetDateTime(DateTime? time);
        bool StartSync();
        bool StopSync();

        bool ArmAreas(IEnumerable<int> areaIds);
        bool ArmAllAreas();
        bool ForceArmAreas(IEnumerable<int> areaIds);
        bool ForceArmAllAreas();
        bool DisarmAreas(IEnumerable<int> areaIds);
        bool DisarmAllAreas();

        bool InhibitZone(int zoneId);
        bool UninhibitZone(int zoneId);

        MasterPanelCommSettings CommSettings { get; }
        event ConnectionStatusChanged OnConnectionStatusChanged;
        event SyncDataAvailable OnSyncDataAvailable;
        event PanelEntityUpdated OnPanelEntityUpdated;

        bool StartSyncZone(int zoneId);
        bool StartSyncArea(int areaId);
    }
}
