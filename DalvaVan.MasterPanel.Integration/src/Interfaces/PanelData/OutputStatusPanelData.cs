/*
 * Holds whether one output is active and whether it is inverted.
 */
namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class OutputStatusPanelData : IHasPresencePanelData
    {
        /// <summary>
        /// Starts as present. SetNotPresent stores the id and clears the flag, and code outside
        /// this class cannot set it back to true.
        /// </summary>
        public OutputStatusPanelData()
        {
            IsPresent = true;
        }

        public int Id { get; set; }
        public bool Inverted { get; set; }
        public bool Active { get; set; }
        public bool IsPresent { get; private set; }

        public void SetNotPresent(int outputId)
        {
            Id = outputId;
            IsPresent = false;
        }
    }
}
