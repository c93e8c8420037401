namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.DGP
{
    /// <summary>
    ///     Base Class for DGP SirenMonitorFail EventData
    /// </summary>
    public class DGPPanelSirenMonitorFailEventData : DGPPanelEventData
    {
        public DGPPanelSirenMonitorFailEventData(string msg) : base(msg)
        {

        }

        /// <summary>
        /// The <see cref="DGPSirenType"/> from the <see cref="DGPPanelSirenMonitorFailEventData"/> that occured
        /// </summary>
        public DGPSirenType SirenType { get; set; }

        public enum DGPSirenType
        {
            Unknown,
            External,
            Internal,
            Strobe
        }
    }
}
