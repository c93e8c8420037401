/*
 * Carries the object, area and panel ids of an area Disram action as event arguments that
 * serialize as a data contract and convert to a web service notification; the empty constructor
 * leaves every id at 0.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using SoftwareHouse.CrossFire.Common.Core;

namespace DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.Args
{
    [Serializable]
    [DataContract(Namespace = "DalvaVan.CCureIntegration.MasterPanel.Objects.Actions.Args")]
    public class MasterPanelAreaDisramActionArgs : EventArgs, IWSNotification
    {
        public MasterPanelAreaDisramActionArgs() { }

        public MasterPanelAreaDisramActionArgs(int objId, int areaId, int panelId)
        {
            this.ObjectId = objId;
            this.AreaId = areaId;
            this.PanelId = panelId;
        }

        [DataMember]
        public int ObjectId { get; set; }

        [DataMember]
        public int AreaId { get; set; }

        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// Converts a typed Notification Args object to a WebService compatible object.
        /// </summary>
        /// <returns>A Web Service compatible object.</returns>
        public WSNotification ExtractWSNotification(INotifier sender, CultureInfo culture)
        {
            // Only the sender's OptimizedObject and this class's full type name reach the
            // notification; the ids and culture are not passed, and a null sender throws.
            return new WSNotification(sender.OptimizedObject, GetType().FullName);
        }
    }
}
