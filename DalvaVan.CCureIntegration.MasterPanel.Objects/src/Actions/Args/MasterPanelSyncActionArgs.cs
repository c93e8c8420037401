/*
 * Carries the object id of a Sync action as event arguments that serialize as a data contract and
 * convert to a web service notification; the empty constructor leaves the id at 0.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using SoftwareHouse.CrossFire.Common.Core;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.Args
{
    [Serializable]
    [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.Args")]
    public class MasterPanelSyncActionArgs : EventArgs, IWSNotification
    {
        public MasterPanelSyncActionArgs() { }

        public MasterPanelSyncActionArgs(int objId)
        {
            this.ObjectId = objId;
        }

        [DataMember]
        public int ObjectId { get; set; }

        /// <summary>
        /// Converts a typed Notification Args object to a WebService compatible object.
        /// </summary>
        /// <returns>A Web Service compatible object.</returns>
        public WSNotification ExtractWSNotification(INotifier sender, CultureInfo culture)
        {
            // Uses only the sender's OptimizedObject and this type's full name; ObjectId and
            // culture are ignored.
            return new WSNotification(sender.OptimizedObject, GetType().FullName);
        }
    }
}
