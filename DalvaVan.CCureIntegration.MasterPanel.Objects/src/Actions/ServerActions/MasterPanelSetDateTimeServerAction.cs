/*
 * Issues the MasterPanelSetDateTime command to one MasterPanel, carrying the workstation's current
 * local time, and journals the outcome. Execute finds the panel by TargetId, builds the args from
 * its ObjectID and DateTime.Now, and sends panel and args as a Notify service request addressed by
 * the IClientInterfaceEngine type name. A request that returns is followed by an entry tied to the
 * panel. A missing panel or a caught exception gives an entry with no primary object.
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
    public class MasterPanelSetDateTimeServerAction : IServerAction
    {
        public MasterPanelSetDateTimeServerAction()
        {
            this.ConfigurationType = typeof(MasterPanelSetDateTimeServerAction).FullName;
            this.TargetType = typeof(MasterPanel).FullName;
        }

        public string TargetType { get; set; }

        public int TargetId { get; set; }

        public string ConfigurationType { get; set; }

        public void Execute()
        {
            try
            {
                var panel = ClientServerConnection.Instance.FindObject(typeof(MasterPanel), this.TargetId) as MasterPanel;

                if (panel == null)
                {
                    JournalWriter.Write(null, DateTime.UtcNow, MasterClassicJournalFormatBase.TAG_TextMessage, "Client Workstation", $"Cannot issue SetDateTime command to Master Panel Server. Unable to find MasterPanel. TargetId {this.TargetId}");
                    return;
                }

                // DateTime.Now is local time with Kind Local, read when Execute runs, whereas the
                // journal entries are stamped with DateTime.UtcNow; on a UTC+2 machine at 10:00
                // UTC the args carry 12:00.
                var actionArgs = new MasterPanelSetDateTimeActionArgs(panel.ObjectID, DateTime.Now);
                var result = ClientServerConnection.Instance.ServiceRequest(typeof(SoftwareHouse.CrossFire.Common.ClientInterfaceLayer.IClientInterfaceEngine).FullName, "Notify", panel, actionArgs, true);

                JournalWriter.Write(panel, DateTime.UtcNow, MasterClassicJournalFormatBase.TAG_TextMessage, "Client Workstation", $"Issued SetDateTime command to Master Panel Server. Panel Id {this.TargetId}");
            }
            catch (Exception)
            {
                JournalWriter.Write(null, DateTime.UtcNow, MasterClassicJournalFormatBase.TAG_TextMessage, "Client Workstation", $"Exception thrown attempting to issue SetDateTime command to Server. Panel Id {this.TargetId}");
            }
        }
    }
}
