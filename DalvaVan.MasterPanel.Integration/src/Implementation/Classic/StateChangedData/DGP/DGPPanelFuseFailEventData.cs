namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.StateChangedData.DGP
{
    /// <summary>
    ///     Base Class for DGP FuseFail EventData
    /// </summary>
    public class DGPPanelFuseFailEventData : DGPPanelEventData
    {
        public DGPPanelFuseFailEventData(string msg) : base(msg)
        {

        }

        /// <summary>
        /// The <see cref="DGPFuseType"/> for the <see cref="DGPPanelFuseFailEventData"/> that occured
        /// </summary>
        public DGPFuseType FuseType { get; set; }

        public enum DGPFuseType
        {
            Unknown,
            Strobe,
            ExternalSiren,
            InternalSiren,
            Comms,
            Aux,
            Battery
        }
    }
}
