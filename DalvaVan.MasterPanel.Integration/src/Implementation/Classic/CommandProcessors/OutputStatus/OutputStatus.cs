namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.OutputStatus
{
    public class OutputStatus
    {
        /// <summary>
        /// Output Id
        /// </summary>
        public int OutputId { get; set; }
        /// <summary>
        /// Active
        /// </summary>
        public bool Active { get; set; }
        /// <summary>
        /// Inverted
        /// </summary>
        public bool Inverted { get; set; }
    }
}
