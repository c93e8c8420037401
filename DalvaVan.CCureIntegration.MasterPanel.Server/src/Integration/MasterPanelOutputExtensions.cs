using System.Diagnostics;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Helpers;
using DalvaVan.MasterPanel.Integration.Interfaces.PanelData;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    /// <summary>
    /// Extension methods for the MasterPanelOutput class definition.
    /// </summary>
    public static class MasterPanelOutputExtensions
    {
        /// <summary>
        /// Get a change set based on info data sent by the vendor component.
        /// </summary>
        /// <param name="panelOutput">The CCure object.</param>
        /// <param name="panel">The CCure MasterPanel config entity.</param>
        /// <param name="output">The data received from the vendor.</param>
        public static void FromOutputPanelData(this MasterPanelOutput panelOutput, Objects.MasterPanel panel, OutputInfoPanelData output)
        {
            panelOutput.OutputId = output.Id;
            panelOutput.PartitionID = panel.PartitionID;
            panelOutput.PanelId = panel.PanelId;
            panelOutput.Name = $"Output #{output.Id}";
            panelOutput.MasterPanelObjectKey = panel.ObjectKey;
            panelOutput.EventFlag = output.EventFlag ?? 0;
            panelOutput.TimeZone = output.TimeZone;
            panelOutput.Invert = output.Invert;
            panelOutput.InactiveDuringTZ = output.InactiveDuringTZ;
        }

        /// <summary>
        /// Get a change set based on status data sent by the vendor component.
        /// </summary>
        /// <param name="panelOutput">The CCure object.</param>
        /// <param name="panel">The CCure MasterPanel config entity.</param>
        /// <param name="output">The data received from the vendor.</param>
        public static void FromOutputPanelData(this MasterPanelOutput panelOutput, Objects.MasterPanel panel, OutputStatusPanelData output)
        {
            panelOutput.OutputId = output.Id;
            panelOutput.PartitionID = panel.PartitionID;
            panelOutput.PanelId = panel.PanelId;
            panelOutput.MasterPanelObjectKey = panel.ObjectKey;
            panelOutput.Inverted = output.Inverted;
            panelOutput.Active = output.Active;
        }

        /// <summary>
        /// Get a change set based on the status data sent by the vendor component and the current state of the CCure object.
        /// </summary>
        /// <param name="panelOutput">The CCure object.</param>
        /// <param name="current">The data received from the vendor.</param>
        /// <returns>A change set (which may be empty).</returns>
        public static PropertyChanges GetPropertyChanges(this MasterPanelOutput panelOutput, OutputStatusPanelData current)
        {
            Debug.Assert(current != null);

            var changes = new PropertyChanges(panelOutput.ObjectKey);

            if (panelOutput.Inverted != current.Inverted)
            {
                changes.Add($"Inverted", current.Inverted);
            }

            if (panelOutput.Active != current.Active)
            {
                changes.Add($"Active", current.Active);
            }

            return changes;
        }

        /// <summary>
        /// Get a change set based on the info data sent by the vendor component and the current state of the CCure object.
        /// </summary>
        /// <param name="panelOutput">The CCure object.</param>
        /// <param name="current">The data received from the vendor.</param>
        /// <returns>A change set (which may be empty).</returns>
        public static PropertyChanges GetPropertyChanges(this MasterPanelOutput panelOutput, OutputInfoPanelData current)
        {
            Debug.Assert(current != null);

            var changes = new PropertyChanges(panelOutput.ObjectKey);

            if (panelOutput.EventFlag != (current.EventFlag ?? 0))
            {
                changes.Add($"EventFlag", current.EventFlag ?? 0);
            }

            if (panelOutput.TimeZone != current.TimeZone)
            {
                changes.Add($"TimeZone", current.TimeZone);
            }

            if (panelOutput.Invert != current.Invert)
            {
                changes.Add($"Invert", current.Invert);
            }

            if (panelOutput.InactiveDuringTZ != current.InactiveDuringTZ)
            {
                changes.Add($"InactiveDuringTZ", current.InactiveDuringTZ);
            }

            return changes;
        }
    }
}
