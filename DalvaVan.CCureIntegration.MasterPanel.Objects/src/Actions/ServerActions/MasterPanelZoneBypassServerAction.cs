/*
 * Issues the MasterPanelZoneBypass command for one MasterPanelZone and journals the outcome, with
 * the journal text calling it InhibitZone. Execute finds the zone by TargetId, builds
 * MasterPanelZoneBypassActionArgs from its ObjectID and ZoneId, and sends zone and args as a
 * Notify service request addressed by the IClientInterfaceEngine type name. Success is journalled
 * against the zone. A missing zone or a caught exception is journalled with no primary object.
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
    /// <summary>
    /// Serializable with public settable properties, so a stored instance restores its TargetId,
    /// TargetType and ConfigurationType.
    /// </summary>
    [Serializable]
    public class MasterPanelZoneBypassServerAction : IServerAction
    {
        public MasterPanelZoneBypassServerAction()
        {
            this.ConfigurationType = typeof(MasterPanelZoneBypassServerAction).FullName;
            this.TargetType = typeof(MasterPanelZone).FullName;
        }

        public string TargetType { get; set; }

        public int TargetId { get; set; }

        public string ConfigurationType { get; set; }

        public void Execute()
        {
            try
            {
                var zone = ClientServerConnection.Instance.FindObject(typeof(MasterPanelZone), this.TargetId) as MasterPanelZone;

                if (zone == null)
                {
                    JournalWriter.Write(null, DateTime.UtcNow, MasterClassicJournalFormatBase.TAG_TextMessage, "Client Workstation", $"Cannot issue InhibitZone command to Master Panel Server. Unable to find MasterPanelZone. TargetId {this.TargetId}");
                    return;
                }

                var actionArgs = new MasterPanelZoneBypassActionArgs(zone.ObjectID, zone.ZoneId);
                var result = ClientServerConnection.Instance.ServiceRequest(typeof(SoftwareHouse.CrossFire.Common.ClientInterfaceLayer.IClientInterfaceEngine).FullName, "Notify", zone, actionArgs, true);

                JournalWriter.Write(zone, DateTime.UtcNow, MasterClassicJournalFormatBase.TAG_TextMessage, "Client Workstation", $"Issued InhibitZone command to Master Panel Server. Zone Id {this.TargetId}");
            }
            catch (Exception)
            {
                // An exception thrown by this write is not caught and leaves Execute.
                JournalWriter.Write(null, DateTime.UtcNow, MasterClassicJournalFormatBase.TAG_TextMessage, "Client Workstation", $"Exception thrown attempting to issue InhibitZone command to Server. Target Id {this.TargetId}");
            }
        }
    }
}
