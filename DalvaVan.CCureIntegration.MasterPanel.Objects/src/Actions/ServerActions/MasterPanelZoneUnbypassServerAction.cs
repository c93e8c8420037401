/*
 * Unbypasses one zone as a server action: Execute finds the MasterPanelZone with id TargetId,
 * wraps its ObjectID and ZoneId in unbypass args and sends both through the client interface
 * engine's Notify service. Each outcome, whether not found, sent or failed, is journaled as a text
 * message from the client workstation.
 */
using System;
using SoftwareHouse.CrossFire.Common.Interfaces;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Journalling.Writers;
using DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.Args;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.ServerActions
{
  [Serializable]
  public class MasterPanelZoneUnbypassServerAction : IServerAction
  {
    public MasterPanelZoneUnbypassServerAction()
    {
      this.ConfigurationType = typeof(MasterPanelZoneUnbypassServerAction).FullName;
      this.TargetType = typeof(MasterPanelZone).FullName;
    }

    #region IServerAction Members
    public string TargetType { get; set; }
    public int TargetId { get; set; }
    public string ConfigurationType { get; set; }

    public void Execute()
    {
      try
      {
        // The as cast yields null both when no object has this id and when the object found is not
        // a MasterPanelZone, and both cases end in the journal entry below.
        MasterPanelZone panel = ClientServerConnection.Instance.FindObject(typeof(MasterPanelZone), this.TargetId) as MasterPanelZone;

        if (panel == null)
        {
          JournalWriter.Write(null, DateTime.UtcNow, "TextMessage", "Client Workstation", string.Format("Cannot issue UninhibitZone command to Master Panel Server. Unable to find MasterPanelZone. TargetId {0}", TargetId));
          return;
        }

        MasterPanelZoneUnbypassActionArgs args = new MasterPanelZoneUnbypassActionArgs(panel.ObjectID, panel.ZoneId);

        ClientServerConnection.Instance.ServiceRequest(typeof(IClientInterfaceEngine).FullName, "Notify", new object[] {
                    panel, // The Panel
                    args, // The Event Args
                    true // Must be sent
                });

        JournalWriter.Write(panel, DateTime.UtcNow, "TextMessage", "Client Workstation", string.Format("Issued UninhibitZone command to Master Panel Server. Zone Id {0}", TargetId));
      }
      catch (Exception)
      {
        // Any exception from the lookup, the Notify request or the success journal entry lands
        // here and is swallowed; the journal records only TargetId, not the exception.
        JournalWriter.Write(null, DateTime.UtcNow, "TextMessage", "Client Workstation", string.Format("Exception thrown attempting to issue UninhibitZone command to Server. Target Id {0}", TargetId));
      }
    }

    #endregion
  }
}
