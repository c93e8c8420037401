namespace DalvaVan.MasterPanel.Integration.Interfaces
{
    /// <summary>
    /// Marker for every piece of data the panel layer hands to its users (sync data, panel entities).
    /// </summary>
    public interface IPanelData
    {
    }
}
