/*
 * Plain holder for one DGP record decoded from a dgp:record reply; the constructor starts DgpType
 * at DGPType.Unknown, so an unset record does not look like a real type.
 */
namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DGP
{
    public class DGPInfo
    {
        public DGPInfo()
        {
            DgpType = DGPType.Unknown;
        }
        public int DgpId { get; set; }
        public DGPType DgpType { get; set; }
        public bool Poll { get; set; }
        public int? AcpoArea { get; set; }
        public int EfBatteryTest { get; set; }
    }
}
