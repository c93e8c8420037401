/*
 * Holds the settings of one output as parsed from an output:record. EventFlag is nullable because
 * it is read with GetIntOrNullableProperty.
 */
namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Output
{
    public class OutputInfo
    {
        public int OutputId { get; set; }
        public int? EventFlag { get; set; }
        public int TimeZone { get; set; }
        public bool Invert { get; set; }
        public bool InactiveDuringTZ { get; set; }
    }
}
