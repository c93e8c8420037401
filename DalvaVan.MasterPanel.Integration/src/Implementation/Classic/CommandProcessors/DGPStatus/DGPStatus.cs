/*
 * Holds the decoded status of one DGP as filled by DGPStatusRequestCmdStateObject: a set of
 * condition flags plus InternalFlags, which that class fills from the internal.1 to internal.6
 * properties of the reply.
 */
namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DGPStatus
{
    public class DGPStatus
    {
        public int DgpId { get; set; }
        public bool Polled { get; set; }
        public bool Offline { get; set; }
        public bool Inhibited { get; set; }
        public bool TamperInhibited { get; set; }
        public bool BatteryMissing { get; set; }
        public bool BatteryTest { get; set; }
        public bool LowBattery { get; set; }
        public bool MainsFail { get; set; }
        public bool BatteryTestFail { get; set; }
        public bool FuseFail { get; set; }
        public bool SirenFail { get; set; }
        public bool Tamper { get; set; }
        public bool[] InternalFlags { get; set; }
        public bool DipSw5 { get; set; }
        public bool ClockedOutput { get; set; }
    }
}
