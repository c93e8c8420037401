/*
 * Carries an object id and a date and time for a set-date-time action as event arguments that
 * serialize as a data contract and convert to a web service notification.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using SoftwareHouse.CrossFire.Common.Core;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.Args
{
  [Serializable]
  [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.Args")]
  public class MasterPanelSetDateTimeActionArgs : EventArgs, IWSNotification
  {
    public MasterPanelSetDateTimeActionArgs()
    {
    }

    public MasterPanelSetDateTimeActionArgs(int objId, DateTime dt)
    {
      this.ObjectId = objId;
      this.DateTime = dt;
    }

    [DataMember]
    public int ObjectId { get; set; }

    /// <summary>
    /// The empty constructor leaves this at DateTime.MinValue and ObjectId at 0.
    /// </summary>
    [DataMember]
    public DateTime DateTime { get; set; }

    /// <summary>
    /// Converts a typed Notification Args object to a WebService compatible object.
    /// </summary>
    /// <returns>A Web Service compatible object.</returns>
    public WSNotification ExtractWSNotification(INotifier sender, CultureInfo culture)
    {
      // Neither the date nor the culture reaches the notification; only the sender's
      // OptimizedObject and this type's full name do.
      return new WSNotification(sender.OptimizedObject, GetType().FullName);
    }
  }
}
