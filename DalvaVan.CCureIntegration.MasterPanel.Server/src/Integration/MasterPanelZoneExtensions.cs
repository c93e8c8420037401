/*
 * Maps panel zone data onto MasterPanelZone records. The From methods fill every listed field of a
 * record from zone info or zone status data. The GetPropertyChanges methods compare an existing
 * record with fresh data and add only the differing fields. GetSupervisionStateChanges derives a
 * supervision state from an event message. Both the filling and comparing paths store a null
 * ZoneType or AlarmGroup as -1 and enums as ints, so values written by one are read consistently
 * by the other.
 */
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using MasterPanelZone = DalvaVan.CCureIntegration.MasterPanel.Objects.MasterPanelZone;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    using MasterPanel = DalvaVan.CCureIntegration.MasterPanel.Objects.MasterPanel;

    public static class MasterPanelZoneExtensions
    {
        /// <summary>
        /// Sets both the panel identity fields and the configuration fields. The name comes from
        /// the provider, not directly from the zone data.
        /// </summary>
        public static void FromZonePanelData(this MasterPanelZone panelZone, MasterPanel panel,
            ZoneInfoPanelData zone, IZoneNameProvider zoneNameProvider)
        {
            panelZone.ZoneId = zone.Id;
            panelZone.Name = zoneNameProvider.GetZoneName(panel, zone);
            panelZone.PanelId = panel.PanelId;
            panelZone.PartitionID = panel.PartitionID;
            panelZone.MasterPanelObjectKey = panel.ObjectKey;

            // A null from the panel is stored as -1. GetPropertyChanges uses the same mapping, so
            // a null never counts as a change against a stored -1.
            panelZone.ZoneType = zone.ZoneType ?? -1;
            panelZone.AlarmGroup = zone.AlarmGroup ?? -1;
            panelZone.AssignedAreas = zone.AssignedAreasString;
            panelZone.TestType = (int)zone.TestType;
            panelZone.WalkTestExcluded = zone.WalkTestExcluded;
            panelZone.DisableInhibit = zone.DisableInhibit;
            panelZone.SoakTestSetting = zone.SoakTest;
            panelZone.UserWalkTest = zone.UserWalkTest;
            panelZone.AntiMaskSetting = zone.AntiMask;
            panelZone.PerimeterZone = zone.PerimeterZone;
            panelZone.TamperWhenArmed = zone.TamperWhenArmed;
        }

        /// <summary>
        /// Copies only identity and live status fields. Name and configuration fields are left at
        /// whatever the record already holds.
        /// </summary>
        public static void FromZoneStatusPanelData(this MasterPanelZone panelZone, MasterPanel panel, ZoneStatusPanelData zoneStatus)
        {
            panelZone.ZoneId = zoneStatus.Id;
            panelZone.PanelId = panel.PanelId;
            panelZone.PartitionID = panel.PartitionID;
            panelZone.MasterPanelObjectKey = panel.ObjectKey;

            panelZone.AlarmReported = zoneStatus.AlarmReported;
            panelZone.Disabled = zoneStatus.Disabled;
            panelZone.Inhibited = zoneStatus.Inhibited;
            panelZone.SoakTest = zoneStatus.SoakTest;
            panelZone.Changed = zoneStatus.Changed;
            panelZone.AntiMask = zoneStatus.AntiMask;
            // Both casts convert by numeric value between different enum types, so their
            // underlying values must correspond.
            panelZone.CurrentStatus = (CurrentZoneState)zoneStatus.CurrentStatus;
            panelZone.LatchedStatus = (ZoneLatchedState)zoneStatus.LatchedStatus;
        }

        /// <summary>
        /// Compares configuration fields only. Identity fields such as ZoneId and PanelId are never
        /// part of the change set.
        /// </summary>
        public static PropertyChanges GetPropertyChanges(this MasterPanelZone panelZone, MasterPanel panel, ZoneInfoPanelData current, IZoneNameProvider zoneNameProvider)
        {
            // The change set is keyed by the record's ObjectKey and is returned even when empty.
            var changes = new PropertyChanges(panelZone.ObjectKey);
            // The name is recomputed through the provider on every call, so a provider that names
            // zones differently produces a Name change even when the panel data is unchanged.
            var name = zoneNameProvider.GetZoneName(panel, current);

            if (name != panelZone.Name)
            {
                changes.Add(nameof(MasterPanelZone.Name), name);
            }

            // For example, with a stored -1 and a null current ZoneType, -1 equals -1 and nothing
            // is added. With a current value of 3, ZoneType is added with the value 3.
            if ((current.ZoneType ?? -1) != panelZone.ZoneType)
            {
                changes.Add(nameof(MasterPanelZone.ZoneType), current.ZoneType ?? -1);
            }

            if ((current.AlarmGroup ?? -1) != panelZone.AlarmGroup)
            {
                changes.Add(nameof(MasterPanelZone.AlarmGroup), current.AlarmGroup ?? -1);
            }

            if (current.AssignedAreasString != panelZone.AssignedAreas)
            {
                changes.Add(nameof(MasterPanelZone.AssignedAreas), current.AssignedAreasString);
            }

            // TestType is compared and stored as an int, matching how FromZonePanelData writes it.
            if ((int)current.TestType != panelZone.TestType)
            {
                changes.Add(nameof(MasterPanelZone.TestType), (int)current.TestType);
            }

            if (current.WalkTestExcluded != panelZone.WalkTestExcluded)
            {
                changes.Add(nameof(MasterPanelZone.WalkTestExcluded), current.WalkTestExcluded);
            }

            if (current.DisableInhibit != panelZone.DisableInhibit)
            {
                changes.Add(nameof(MasterPanelZone.DisableInhibit), current.DisableInhibit);
            }

            if (current.SoakTest != panelZone.SoakTestSetting)
            {
                changes.Add(nameof(MasterPanelZone.SoakTestSetting), current.SoakTest);
            }

            if (current.UserWalkTest != panelZone.UserWalkTest)
            {
                changes.Add(nameof(MasterPanelZone.UserWalkTest), current.UserWalkTest);
            }

            if (current.AntiMask != panelZone.AntiMaskSetting)
            {
                changes.Add(nameof(MasterPanelZone.AntiMaskSetting), current.AntiMask);
            }

            if (current.PerimeterZone != panelZone.PerimeterZone)
            {
                changes.Add(nameof(MasterPanelZone.PerimeterZone), current.PerimeterZone);
            }

            if (current.TamperWhenArmed != panelZone.TamperWhenArmed)
            {
                changes.Add(nameof(MasterPanelZone.TamperWhenArmed), current.TamperWhenArmed);
            }

            return changes;
        }

        /// <summary>
        /// Compares status fields only. The same fields are written by FromZoneStatusPanelData.
        /// </summary>
        public static PropertyChanges GetPropertyChanges(this MasterPanelZone panelZone, ZoneStatusPanelData current)
        {
            var changes = new PropertyChanges(panelZone.ObjectKey);

            if (panelZone.AlarmReported != current.AlarmReported)
            {
                changes.Add(nameof(MasterPanelZone.AlarmReported), current.AlarmReported);
            }

            if (panelZone.Disabled != current.Disabled)
            {
                changes.Add(nameof(MasterPanelZone.Disabled), current.Disabled);
            }

            if (panelZone.Inhibited != current.Inhibited)
            {
                changes.Add(nameof(MasterPanelZone.Inhibited), current.Inhibited);
            }

            if (panelZone.SoakTest != current.SoakTest)
            {
                changes.Add(nameof(MasterPanelZone.SoakTest), current.SoakTest);
            }

            if (panelZone.Changed != current.Changed)
            {
                changes.Add(nameof(MasterPanelZone.Changed), current.Changed);
            }

            if (panelZone.AntiMask != current.AntiMask)
            {
                changes.Add(nameof(MasterPanelZone.AntiMask), current.AntiMask);
            }

            // Both statuses are compared as ints, because the stored and reported enum types
            // differ. The change value is written as an int.
            if ((int)panelZone.LatchedStatus != (int)current.LatchedStatus)
            {
                changes.Add(nameof(MasterPanelZone.LatchedStatus), (int)current.LatchedStatus);
            }

            if ((int)panelZone.CurrentStatus != (int)current.CurrentStatus)
            {
                changes.Add(nameof(MasterPanelZone.CurrentStatus), (int)current.CurrentStatus);
            }

            return changes;
        }

        /// <summary>
        /// A recognised fault message sets the matching fault state, and any of the four restore
        /// messages sets Normal. Any other message leaves the state unchanged, so the result
        /// carries no change.
        /// </summary>
        public static PropertyChanges GetSupervisionStateChanges(this MasterPanelZone panelZone, ZoneUpdatedPanelEntity updateInfo)
        {
            var changes = new PropertyChanges(panelZone.ObjectKey);

            var currSupState = panelZone.SupervisionState;
            var newSupState = currSupState;

            // The message is matched by exact, case-sensitive string comparison.
            switch (updateInfo.PanelEventData.EventMessage)
            {
                case "change-of-state:short-supervision":
                    newSupState = ZoneSupervisionState.ShortSupervision;
                    break;
                case "change-of-state:input-mask":
                    newSupState = ZoneSupervisionState.InputMask;
                    break;
                case "change-of-state:input-fault":
                    newSupState = ZoneSupervisionState.InputFault;
                    break;
                case "change-of-state:zone-in-mask-trouble":
                    newSupState = ZoneSupervisionState.MaskTrouble;
                    break;

                // A restore resets to Normal whichever fault is current. For example, a record in
                // InputMask receiving input-fault-restore becomes Normal.
                case "change-of-state:input-fault-restore":
                case "change-of-state:input-mask-restore":
                case "change-of-state:short-supervision-restore":
                case "change-of-state:zone-in-mask-trouble-restore":
                    newSupState = ZoneSupervisionState.Normal;
                    break;
            }

            // A repeated fault message yields an empty change set, because the new state equals
            // the stored one.
            if (newSupState != currSupState)
            {
                changes.Add(nameof(MasterPanelZone.SupervisionState), newSupState);
            }

            return changes;
        }
    }


}
