/*
 * Holds the polling, offline, tamper and inhibit flags of one RAS.
 */
namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class RASStatusPanelData : IHasPresencePanelData
    {
        /// <summary>
        /// Starts as present. SetNotPresent records the id and marks the RAS as absent, and leaves
        /// the other flags as they were.
        /// </summary>
        public RASStatusPanelData()
        {
            IsPresent = true;
        }

        public int Id { get; set; }
        public bool Polled { get; set; }
        public bool Offline { get; set; }
        public bool Tamper { get; set; }
        public bool Inhibited { get; set; }
        public bool TamperInhibited { get; set; }
        public bool IsPresent { get; private set; }

        public void SetNotPresent(int id)
        {
            Id = id;
            IsPresent = false;
        }
    }
}
