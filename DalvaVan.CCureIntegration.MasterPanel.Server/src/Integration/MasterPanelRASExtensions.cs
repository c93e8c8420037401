using System.Diagnostics;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers;
using DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.RAS;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    /// <summary>
    /// Extension methods for the MasterPanelRAS class.
    /// </summary>
    public static class MasterPanelRASExtensions
    {
        /// <summary>
        /// Get a change set based on info data sent by the vendor component.
        /// </summary>
        /// <param name="panelRAS">The CCure object</param>
        /// <param name="panel">The CCure MasterPanel config entity.</param>
        /// <param name="ras">The data received from the vendor.</param>
        public static void FromRASPanelData(this MasterPanelRAS panelRAS, Objects.MasterPanel panel, RASInfoPanelData ras)
        {
            panelRAS.RASId = ras.Id;
            panelRAS.PartitionID = panel.PartitionID;
            panelRAS.PanelId = panel.PanelId;
            panelRAS.Name = $"RAS #{ras.Id}";
            panelRAS.MasterPanelObjectKey = panel.ObjectKey;
            panelRAS.AlarmGroup = ras.AlarmGroup;
            panelRAS.MenuAlarmGroup = ras.MenuAlarmGroup;
            panelRAS.EfDoor = ras.EfDoor;
            panelRAS.OutputController = ras.OutputController ?? -1;
            panelRAS.LCDKeypad = ras.LCDKeypad;
            panelRAS.RestrictLocal = ras.RestrictLocal;
            panelRAS.ResetSetting = ras.Reset;
            panelRAS.EEBuzzer = ras.EEBuzzer;
            panelRAS.AlarmCodes = ras.AlarmCodes;
            panelRAS.Toggle = ras.Toggle;
            panelRAS.TimedLockout = ras.TimedLockout;
        }

        /// <summary>
        /// Get a change set based on status data sent by the vendor component.
        /// </summary>
        /// <param name="panelRAS">The CCure object.</param>
        /// <param name="panel">The CCure MasterPanel config entity.</param>
        /// <param name="ras">The data received from the vendor.</param>
        public static void FromRASPanelData(this MasterPanelRAS panelRAS, Objects.MasterPanel panel, RASStatusPanelData ras)
        {
            panelRAS.RASId = ras.Id;
            panelRAS.PartitionID = panel.PartitionID;
            panelRAS.PanelId = panel.PanelId;
            panelRAS.MasterPanelObjectKey = panel.ObjectKey;
            panelRAS.Polled = ras.Polled;
            panelRAS.Offline = ras.Offline;
            panelRAS.Inhibited = ras.Inhibited;
            panelRAS.TamperInhibited = ras.TamperInhibited;
            panelRAS.Tamper = ras.Tamper;
        }

        /// <summary>
        /// Get a change set based on the status data sent by the vendor component and the current state of the CCure object.
        /// </summary>
        /// <param name="panelRAS">The CCure object.</param>
        /// <param name="current">The data received from the vendor.</param>
        /// <returns>A change set (which may be empty).</returns>
        public static PropertyChanges GetPropertyChanges(this MasterPanelRAS panelRAS, RASStatusPanelData current)
        {
            Debug.Assert(current != null);

            var changes = new PropertyChanges(panelRAS.ObjectKey);

            if (panelRAS.Polled != current.Polled)
            {
                changes.Add($"Polled", current.Polled);
            }

            if (panelRAS.Offline != current.Offline)
            {
                changes.Add($"Offline", current.Offline);
            }

            if (panelRAS.Inhibited != current.Inhibited)
            {
                changes.Add($"Inhibited", current.Inhibited);
            }

            if (panelRAS.TamperInhibited != current.TamperInhibited)
            {
                changes.Add($"TamperInhibited", current.TamperInhibited);
            }

            if (panelRAS.Tamper != current.Tamper)
            {
                changes.Add($"Tamper", current.Tamper);
            }

            return changes;
        }

        /// <summary>
        /// Get a change set based on the info data sent by the vendor component and the current state of the CCure object.
        /// </summary>
        /// <param name="panelRAS">The CCure object.</param>
        /// <param name="current">The data received from the vendor.</param>
        /// <returns>A change set (which may be empty).</returns>
        public static PropertyChanges GetPropertyChanges(this MasterPanelRAS panelRAS, RASInfoPanelData current)
        {
            Debug.Assert(current != null);

            var changes = new PropertyChanges(panelRAS.ObjectKey);

            if (panelRAS.AlarmGroup != current.AlarmGroup)
            {
                changes.Add($"AlarmGroup", current.AlarmGroup);
            }

            if (panelRAS.MenuAlarmGroup != current.MenuAlarmGroup)
            {
                changes.Add($"MenuAlarmGroup", current.MenuAlarmGroup);
            }

            if (panelRAS.EfDoor != current.EfDoor)
            {
                changes.Add($"EfDoor", current.EfDoor);
            }

            if (panelRAS.OutputController != (current.OutputController ?? -1))
            {
                changes.Add($"OutputController", current.OutputController ?? -1);
            }

            if (panelRAS.LCDKeypad != current.LCDKeypad)
            {
                changes.Add($"LCDKeypad", current.LCDKeypad);
            }

            if (panelRAS.RestrictLocal != current.RestrictLocal)
            {
                changes.Add($"RestrictLocal", current.RestrictLocal);
            }

            if (panelRAS.ResetSetting != current.Reset)
            {
                changes.Add($"ResetSetting", current.Reset);
            }

            if (panelRAS.EEBuzzer != current.EEBuzzer)
            {
                changes.Add($"EEBuzzer", current.EEBuzzer);
            }

            if (panelRAS.AlarmGroup != current.AlarmGroup)
            {
                changes.Add($"AlarmGroup", current.AlarmGroup);
            }

            if (panelRAS.AlarmCodes != current.AlarmCodes)
            {
                changes.Add($"AlarmCodes", current.AlarmCodes);
            }

            if (panelRAS.Toggle != current.Toggle)
            {
                changes.Add($"Toggle", current.Toggle);
            }

            if (panelRAS.TimedLockout != current.TimedLockout)
            {
                changes.Add($"TimedLockout", current.TimedLockout);
            }

            return changes;
        }

        /// <summary>
        /// Get a change set indicating if a duress code was just entered on the keypad associated with the RAS.
        /// </summary>
        /// <param name="panelRAS">The CCure object.</param>
        /// <param name="rasUpdated">The indication from the vendor that the object state should be checked</param>
        /// <returns>A change set (which may be empty).</returns>
        public static PropertyChanges GetDuressCodeEntered(this MasterPanelRAS panelRAS, RASUpdatedPanelEntity rasUpdated)
        {
            var changes = new PropertyChanges(panelRAS.ObjectKey);

            if (rasUpdated.PanelEventData is RASUserPanelEventData)
            {
                var originalValue = panelRAS.DuressCodeEntered;
                var newValue = originalValue;

                switch (((RASUserPanelEventData) rasUpdated.PanelEventData).EventMessage)
                {
                    case "change-of-state:duress-code-entered":
                        newValue = true;
                        break;

                    case "change-of-state:duress-code-restored":
                        newValue = false;
                        break;
                }

                if (originalValue != newValue)
                {
                    changes.Add("DuressCodeEntered", newValue);
                }
            }

            return changes;
        }
    }
}
