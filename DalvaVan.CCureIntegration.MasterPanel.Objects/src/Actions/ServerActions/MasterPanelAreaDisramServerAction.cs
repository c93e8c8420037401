/*
 * Issues the MasterPanelAreaDisram command for one MasterPanelArea and journals the outcome.
 * Execute finds the area by TargetId, packs its ObjectID, AreaId and PanelId into
 * MasterPanelAreaDisramActionArgs, and sends area and args as a Notify service request addressed
 * by the IClientInterfaceEngine type name. It then writes a text journal entry tied to the area. A
 * missing area or any caught exception instead produces an entry with no primary object.
 */
using DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.Args;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.CrossFire.Common.Interfaces;
using SoftwareHouse.CrossFire.Common.Objects;
using System;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.ServerActions
{
    [Serializable]
    public class MasterPanelAreaDisramServerAction : IServerAction
    {
        public MasterPanelAreaDisramServerAction()
        {
            this.ConfigurationType = typeof(MasterPanelAreaDisramServerAction).FullName;
            this.TargetType = typeof(MasterPanelArea).FullName;
        }

        public string TargetType { get; set; }

        public int TargetId { get; set; }

        public string ConfigurationType { get; set; }

        public void Execute()
        {
            try
            {
                // The as cast gives null both when no object has this ID and when the object found
                // is not a MasterPanelArea.
                var area = ClientServerConnection.Instance.FindObject(typeof(MasterPanelArea), this.TargetId) as MasterPanelArea;

                if (area == null)
                {
                    JournalWriter.Write(null, DateTime.UtcNow, MasterClassicJournalFormatBase.TAG_TextMessage, "Client Workstation", $"Cannot issue Area Disarm command. Unable to find MasterPanelArea. TargetId {this.TargetId}");
                    return;
                }

                var actionArgs = new MasterPanelAreaDisramActionArgs(area.ObjectID, area.AreaId, area.PanelId);
                var result = ClientServerConnection.Instance.ServiceRequest(typeof(SoftwareHouse.CrossFire.Common.ClientInterfaceLayer.IClientInterfaceEngine).FullName, "Notify", area, actionArgs, true);

                JournalWriter.Write(area, DateTime.UtcNow, MasterClassicJournalFormatBase.TAG_TextMessage, "Client Workstation", $"Issued Area Disarm command to Master Panel Server. Area Id {this.TargetId}");
            }
            catch (Exception)
            {
                // Also reached when the success write above throws; an exception from this write
                // itself propagates out of Execute.
                JournalWriter.Write(null, DateTime.UtcNow, MasterClassicJournalFormatBase.TAG_TextMessage, "Client Workstation", $"Exception thrown attempting to issue Area Disarm to Server. Area Id {this.TargetId}");
            }
        }
    }
}
