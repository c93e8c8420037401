using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.UninhibitZone
{
    public class UninhibitZoneCmdStateObject : ICommandStateObject
        {
        /// <summary>
        /// Method called every time before the ATS command is sent.
        /// Should return an indication of whether the state object is
        /// appropriately set to proceed.
        /// </summary>
        /// <returns></returns>
        public bool CanBuildRequest()
        {
            return ZoneId != 0;
        }

        /// <summary>
        /// The zone id to uninhibit
        /// </summary>
        public int ZoneId { get; set; }

        public bool Result { get; set; }
    }
}
