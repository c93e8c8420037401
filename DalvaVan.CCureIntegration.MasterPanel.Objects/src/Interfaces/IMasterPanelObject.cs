/*
 * Describes a panel connection as an IObject: name, folder and partition, network address, port,
 * password, poll frequency, last sync result and communication and online state.
 */
using System;
using SoftwareHouse.CrossFire.Common.ObjectDefinitions;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Interfaces
{
    public interface IMasterPanelObject : IObject
    {
        Guid GUID { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        int FolderID { get; set; }
        int PartitionID { get; set; }
        bool Enabled { get; set; }
        int PanelType { get; set; }
        string IpAddress { get; set; }
        int Port { get; set; }
        string Password { get; set; }
        int PanelId { get; set; }
        int PollFreq { get; set; }
        DateTime LastSyncTime { get; set; }
        bool LastSyncSuccessful { get; set; }
        CommState CommunicationState { get; set; }
        OnlineState OnlineState { get; set; }
        /// <summary>
        /// The only get-only member, so callers cannot set MonitorState through this interface.
        /// </summary>
        MonitorState MonitorState { get; }
    }
}
