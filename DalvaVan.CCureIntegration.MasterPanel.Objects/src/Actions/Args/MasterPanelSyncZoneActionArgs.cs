/*
 * Carries an object id and a zone id for a zone sync action as event arguments that serialize as a
 * data contract and convert to a web service notification.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using SoftwareHouse.CrossFire.Common.Core;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.Args
{
    [Serializable]
    [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.Args")]
    public class MasterPanelSyncZoneActionArgs : EventArgs, IWSNotification
    {
        public MasterPanelSyncZoneActionArgs() { }

        public MasterPanelSyncZoneActionArgs(int objId, int zoneId)
        {
            this.ObjectId = objId;
            this.ZoneId = zoneId;
        }

        [DataMember]
        public int ObjectId { get; set; }

        [DataMember]
        public int ZoneId { get; set; }

        /// <summary>
        /// Converts a typed Notification Args object to a WebService compatible object.
        /// </summary>
        /// <returns>A Web Service compatible object.</returns>
        public WSNotification ExtractWSNotification(INotifier sender, CultureInfo culture)
        {
            // Only the sender's OptimizedObject and this class's full type name go into the
            // notification; neither id nor the culture is used, and a null sender throws.
            return new WSNotification(sender.OptimizedObject, GetType().FullName);
        }
    }
}
