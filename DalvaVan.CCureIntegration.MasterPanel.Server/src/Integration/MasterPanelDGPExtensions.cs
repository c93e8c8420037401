using System.Diagnostics;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    /// <summary>
    /// Extension methods for the MasterPanelDGP class.
    /// </summary>
    public static class MasterPanelDGPExtensions
    {
        /// <summary>
        /// Get change sets based on info data sent by the vendor component.
        /// </summary>
        /// <param name="panelDGP">The CCure object.</param>
        /// <param name="panel">The CCure MasterPanel config entity.</param>
        /// <param name="dgp">The data received from the vendor.</param>
        public static void FromDGPPanelData(this MasterPanelDGP panelDGP, Objects.MasterPanel panel, DGPInfoPanelData dgp)
        {
            panelDGP.DGPId = dgp.Id;
            panelDGP.PartitionID = panel.PartitionID;
            panelDGP.PanelId = panel.PanelId;
            panelDGP.Name = $"DGP #{dgp.Id}";
            panelDGP.MasterPanelObjectKey = panel.ObjectKey;
            panelDGP.DGPType = (DGPType)dgp.DGPType;
            panelDGP.Poll = dgp.Poll;
            panelDGP.AcpoArea = dgp.AcpoArea ?? -1;
            panelDGP.EfBatteryTest = dgp.EfBatteryTest;
        }

        /// <summary>
        /// Get a change set based on status data sent by the vendor component.
        /// </summary>
        /// <param name="panelDGP">The CCure object.</param>
        /// <param name="panel">The CCure MasterPanel config entity.</param>
        /// <param name="dgp">The data received from the vendor.</param>
        public static void FromDGPPanelData(this MasterPanelDGP panelDGP, Objects.MasterPanel panel, DGPStatusPanelData dgp)
        {
            panelDGP.DGPId = dgp.Id;
            panelDGP.PartitionID = panel.PartitionID;
            panelDGP.PanelId = panel.PanelId;
            panelDGP.MasterPanelObjectKey = panel.ObjectKey;
            panelDGP.Polled = dgp.Polled;
            panelDGP.Offline = dgp.Offline;
            panelDGP.Inhibited = dgp.Inhibited;
            panelDGP.TamperInhibited = dgp.TamperInhibited;
            panelDGP.BatteryMissing = dgp.BatteryMissing;
            panelDGP.BatteryTest = dgp.BatteryTest;
            panelDGP.LowBattery = dgp.LowBattery;
            panelDGP.MainsFail = dgp.MainsFail;
            panelDGP.BatteryTestFail = dgp.BatteryTestFail;
            panelDGP.FuseFail = dgp.FuseFail;
            panelDGP.SirenFail = dgp.SirenFail;
            panelDGP.Tamper = dgp.Tamper;
            panelDGP.DipSw5 = dgp.DipSw5;
            panelDGP.ClockedOutput = dgp.ClockedOutput;
        }

        /// <summary>
        /// Get a change set based on the status data sent by the vendor component and the current state of the CCure object.
        /// </summary>
        /// <param name="panelDGP">The CCure object.</param>
        /// <param name="current">The data received from the vendor.</param>
        /// <returns>A change set (which may be empty).</returns>
        public static PropertyChanges GetPropertyChanges(this MasterPanelDGP panelDGP, DGPStatusPanelData current)
        {
            Debug.Assert(current != null);

            var changes = new PropertyChanges(panelDGP.ObjectKey);

            if (panelDGP.Polled != current.Polled)
            {
                changes.Add($"Polled", current.Polled);
            }

            if (panelDGP.Offline != current.Offline)
            {
                changes.Add($"Offline", current.Offline);
            }

            if (panelDGP.Inhibited != current.Inhibited)
            {
                changes.Add($"Inhibited", current.Inhibited);
            }

            if (panelDGP.TamperInhibited != current.TamperInhibited)
            {
                changes.Add($"TamperInhibited", current.TamperInhibited);
            }

            if (panelDGP.BatteryMissing != current.BatteryMissing)
            {
                changes.Add($"BatteryMissing", current.BatteryMissing);
            }

            if (panelDGP.BatteryTest != current.BatteryTest)
            {
                changes.Add($"BatteryTest", current.BatteryTest);
            }

            if (panelDGP.LowBattery != current.LowBattery)
            {
                changes.Add($"LowBattery", current.LowBattery);
            }

            if (panelDGP.MainsFail != current.MainsFail)
            {
                changes.Add($"MainsFail", current.MainsFail);
            }

            if (panelDGP.BatteryTestFail != current.BatteryTestFail)
            {
                changes.Add($"BatteryTestFail", current.BatteryTestFail);
            }

            if (panelDGP.FuseFail != current.FuseFail)
            {
                changes.Add($"FuseFail", current.FuseFail);
            }

            if (panelDGP.SirenFail != current.SirenFail)
            {
                changes.Add($"SirenFail", current.SirenFail);
            }

            if (panelDGP.Tamper != current.Tamper)
            {
                changes.Add($"Tamper", current.Tamper);
            }

            if (panelDGP.DipSw5 != current.DipSw5)
            {
                changes.Add($"DipSw5", current.DipSw5);
            }

            if (panelDGP.ClockedOutput != current.ClockedOutput)
            {
                changes.Add($"ClockedOutput", current.ClockedOutput);
            }

            return changes;
        }

        /// <summary>
        /// Get a change set based on the info data sent by the vendor component and the current state of the CCure object.
        /// </summary>
        /// <param name="panelDGP">The CCure object.</param>
        /// <param name="current">The data received from the vendor.</param>
        /// <returns>A change set (which may be empty).</returns>
        public static PropertyChanges GetPropertyChanges(this MasterPanelDGP panelDGP, DGPInfoPanelData current)
        {
            var changes = new PropertyChanges(panelDGP.ObjectKey);

            if (current != null)
            {
                if (panelDGP.DGPType != (DGPType)current.DGPType)
                {
                    changes.Add($"DGPType", current.DGPType);
                }

                if (panelDGP.Poll != current.Poll)
                {
                    changes.Add($"Poll", current.Poll);
                }

                if (panelDGP.AcpoArea != (current.AcpoArea ?? -1))
                {
                    changes.Add($"AcpoArea", current.AcpoArea ?? -1);
                }

                if (panelDGP.EfBatteryTest != current.EfBatteryTest)
                {
                    changes.Add($"EfBatteryTest", current.EfBatteryTest);
                }
            }

            return changes;
        }
    }
}
