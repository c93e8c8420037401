/*
 * Keeps a server-side MasterPanelArea in step with data read from the panel. The FromAreaPanelData
 * overloads fill an area outright. The GetPropertyChanges overloads compare an existing area with
 * fresh panel data, write each differing value back, and return the differences as a
 * PropertyChanges keyed by the area's ObjectKey. The GetAreaStateChange overloads derive AreaState
 * from a panel event message and the panel's online state. The info overloads handle entry and
 * exit time and the name, while the status overloads handle the alarm flags and AreaState.
 */
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using MasterPanelArea = DalvaVan.CCureIntegration.MasterPanel.Objects.MasterPanelArea;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    using MasterPanel = DalvaVan.CCureIntegration.MasterPanel.Objects.MasterPanel;

    public static class MasterPanelAreaExtensions
    {
        /// <summary>
        /// Sets the identity and timing fields. The name comes from areaNameProvider rather than
        /// from area itself, and the partition, panel id and owning panel key are copied from
        /// panel.
        /// </summary>
        public static void FromAreaPanelData(this MasterPanelArea panelArea,
            MasterPanel panel, AreaInfoPanelData area, IAreaNameProvider areaNameProvider)
        {
            panelArea.AreaId = area.Id;
            panelArea.EntryTime = area.EntryTime;
            panelArea.ExitTime = area.ExitTime;
            panelArea.Name = areaNameProvider.GetAreaName(panel, area);
            panelArea.PartitionID = panel.PartitionID;
            panelArea.PanelId = panel.PanelId;
            panelArea.MasterPanelObjectKey = panel.ObjectKey;
        }

        /// <summary>
        /// Sets the same panel links as the info overload, plus every status flag.
        /// </summary>
        public static void FromAreaPanelData(this MasterPanelArea panelArea,
            MasterPanel panel, AreaStatusPanelData area)
        {
            panelArea.AreaId = area.Id;
            panelArea.PanelId = panel.PanelId;
            panelArea.PartitionID = panel.PartitionID;
            panelArea.MasterPanelObjectKey = panel.ObjectKey;
            panelArea.Alarms = area.Alarms;
            panelArea.ActiveZones = area.ActiveZones;
            panelArea.InhibitedZones = area.InhibitedZones;
            panelArea.ExitTimes = area.ExitTimes;
            panelArea.EntryTimes = area.EntryTimes;
            panelArea.LocalAlarms = area.LocalAlarms;
            panelArea.ConsoleWarning = area.ConsoleWarning;
            panelArea.Armed = area.Armed;
            // A plain cast: a panel number with no MasterPanelAreaState member is stored as that
            // number.
            panelArea.AreaState = (MasterPanelAreaState)area.AreaState;
        }

        /// <summary>
        /// Each differing field is written onto panelArea and recorded under its property name, so
        /// a field that already matches produces no entry. Example: stored EntryTime 30 and current
        /// 45 make panelArea.EntryTime 45 and add EntryTime=45 to changes.
        /// </summary>
        public static PropertyChanges GetPropertyChanges(this MasterPanelArea panelArea,
            MasterPanel panel, AreaInfoPanelData current, IAreaNameProvider areaNameProvider)
        {
            var changes = new PropertyChanges(panelArea.ObjectKey);

            // The name is worked out by the provider, the same way FromAreaPanelData does it, so
            // both paths compare like with like.
            var name = areaNameProvider.GetAreaName(panel, current);

            if (panelArea.EntryTime != current.EntryTime)
            {
                panelArea.EntryTime = current.EntryTime;
                changes.Add(nameof(MasterPanelArea.EntryTime), current.EntryTime);
            }

            if (panelArea.ExitTime != current.ExitTime)
            {
                panelArea.ExitTime = current.ExitTime;
                changes.Add(nameof(MasterPanelArea.ExitTime), current.ExitTime);
            }

            // The provider's name is only reported in changes, and panelArea.Name keeps its old
            // value.
            if (name != panelArea.Name)
            {
                changes.Add(nameof(MasterPanelArea.Name), name);
            }
            
            return changes;
        }

        /// <summary>
        /// Uses the same compare, write and record pattern over the status flags. No panel is
        /// needed because the panel links are not compared.
        /// </summary>
        public static PropertyChanges GetPropertyChanges(this MasterPanelArea panelArea,
            AreaStatusPanelData current)
        {
            var changes = new PropertyChanges(panelArea.ObjectKey);

            if (panelArea.Alarms != current.Alarms)
            {
                panelArea.Alarms = current.Alarms;
                changes.Add(nameof(MasterPanelArea.Alarms), current.Alarms);
            }

            if (panelArea.ActiveZones != current.ActiveZones)
            {
                panelArea.ActiveZones = current.ActiveZones;
                changes.Add(nameof(MasterPanelArea.ActiveZones), current.ActiveZones);
            }

            if (panelArea.InhibitedZones != current.InhibitedZones)
            {
                panelArea.InhibitedZones = current.InhibitedZones;
                changes.Add(nameof(MasterPanelArea.InhibitedZones), current.InhibitedZones);
            }

            if (panelArea.ExitTimes != current.ExitTimes)
            {
                panelArea.ExitTimes = current.ExitTimes;
                changes.Add(nameof(MasterPanelArea.ExitTimes), current.ExitTimes);
            }

            if (panelArea.EntryTimes != current.EntryTimes)
            {
                panelArea.EntryTimes = current.EntryTimes;
                changes.Add(nameof(MasterPanelArea.EntryTimes), current.EntryTimes);
            }

            if (panelArea.LocalAlarms != current.LocalAlarms)
            {
                panelArea.LocalAlarms = current.LocalAlarms;
                changes.Add(nameof(MasterPanelArea.LocalAlarms), current.LocalAlarms);
            }

            if (panelArea.ConsoleWarning != current.ConsoleWarning)
            {
                panelArea.ConsoleWarning = current.ConsoleWarning;
                changes.Add(nameof(MasterPanelArea.ConsoleWarning), current.ConsoleWarning);
            }

            if (panelArea.Armed != current.Armed)
            {
                panelArea.Armed = current.Armed;
                changes.Add(nameof(MasterPanelArea.Armed), current.Armed);
            }

            // Compared as an int because the panel data holds a plain number, and the change
            // records that number rather than the enum.
            if ((int)panelArea.AreaState != current.AreaState)
            {
                panelArea.AreaState = (MasterPanelAreaState) current.AreaState;
                changes.Add(nameof(MasterPanelArea.AreaState), current.AreaState);
            }

            return changes;
        }

        /// <summary>
        /// Derives the state from the panel's online state and the event message, and records it
        /// only when it differs from panelArea.AreaState. panelArea itself is not modified.
        /// </summary>
        public static PropertyChanges GetAreaStateChange(this MasterPanelArea panelArea, int panelObjId, AreaUserUpdatedPanelEntity updateInfo)
        {
            var changes = new PropertyChanges(panelArea.ObjectKey);

            MasterPanelAreaState areaState;

            // A panel that is offline, or that cannot be found, makes the area Unknown whatever
            // the event says.
            switch (GetPanelOnlineState(panelObjId))
            {
                case OnlineState.Offline:
                    areaState = MasterPanelAreaState.Unknown;
                    break;

                default:
                    {
                        // Any message not listed below leaves Disarmed. Example:
                        // "change-of-state:area-secured-partset" on an online panel gives
                        // PartArmed, while the same message with the panel offline gives Unknown.
                        areaState = MasterPanelAreaState.Disarmed;

                        switch (updateInfo.PanelEventData.EventMessage)
                        {
                            case "change-of-state:area-armed":
                            case "change-of-state:area-armed-automatically-by-tz":
                            case "change-of-state:area-armed-whilst-in-exit-time":
                                areaState = MasterPanelAreaState.Armed;
                                break;

                            case "change-of-state:area-disarmed-whilst-in-exit-time":
                            case "change-of-state:area-disarmed-automatically-by-tz":
                            case "change-of-state:area-disarmed-after-during-alarm":
                            case "change-of-state:area-disarmed":
                            case "change-of-state:burglar-cancel":
                                areaState = MasterPanelAreaState.Disarmed;
                                break;

                            case "change-of-state:area-secured-partset":
                                areaState = MasterPanelAreaState.PartArmed;
                                break;

                            case "change-of-state:exit-area-fault":
                            case "change-of-state:exit-fault":
                                areaState = MasterPanelAreaState.ExitFault;
                                break;
                        }
                        break;
                    }
            }

            // Compares enum values, so the change records the enum rather than an int as
            // GetPropertyChanges does.
            if (panelArea.AreaState != areaState)
            {
                changes.Add(nameof(MasterPanelArea.AreaState), areaState);
            }

            return changes;
        }

        /// <summary>
        /// Only "area-entry-timer-started" yields InEntry; any other message on an online panel
        /// yields Disarmed.
        /// </summary>
        public static PropertyChanges GetAreaStateChange(this MasterPanelArea panelArea, int panelObjId, AreaUpdatedPanelEntity updateInfo)
        {
            var changes = new PropertyChanges(panelArea.ObjectKey);

            MasterPanelAreaState areaState;

            switch (GetPanelOnlineState(panelObjId))
            {
                case OnlineState.Offline:
                    areaState = MasterPanelAreaState.Unknown;
                    break;

                default:
                    {
                        areaState = MasterPanelAreaState.Disarmed;

                        switch (updateInfo.PanelEventData.EventMessage)
                        {
                            case "change-of-state:area-entry-timer-started":
                                areaState = MasterPanelAreaState.InEntry;
                                break;
                        }
                        break;
                    }
            }

            if (panelArea.AreaState != areaState)
            {
                changes.Add(nameof(MasterPanelArea.AreaState), areaState);
            }

            return changes;
        }

        /// <summary>
        /// Looks the panel up in persistence by its MasterPanel object key. A missing object, or
        /// one that is not a MasterPanel, becomes null through the as-cast.
        /// </summary>
        private static OnlineState GetPanelOnlineState(int panelId)
        {
            var panelObj = (CCurePersistence.FindObjectByKey(typeof(MasterPanel), new ObjectKey(typeof(MasterPanel), panelId)) as MasterPanel);

            // A null panel maps to Offline, which both callers turn into Unknown.
            return panelObj?.OnlineState ?? OnlineState.Offline;
        }
    }
}
