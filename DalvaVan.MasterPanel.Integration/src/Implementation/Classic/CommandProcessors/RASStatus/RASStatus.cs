namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.RASStatus
{
    public class RASStatus
    {
        /// <summary>
        /// RAS Id
        /// </summary>
        public int RasId { get; set; }
        /// <summary>
        /// Polled
        /// </summary>
        public bool Polled { get; set; }
        /// <summary>
        /// Offline
        /// </summary>
        public bool Offline { get; set; }
        /// <summary>
        /// Tamper
        /// </summary>
        public bool Tamper { get; set; }
        /// <summary>
        /// Inhibited
        /// </summary>
        public bool Inhibited { get; set; }
        /// <summary>
        /// Tamper Inhibited
        /// </summary>
        public bool TamperInhibited { get; set; }
    }
}
