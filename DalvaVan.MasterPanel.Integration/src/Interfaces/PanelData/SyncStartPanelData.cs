/*
 * Empty marker item signalling that a sync run has begun.
 */
namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class SyncStartPanelData : IPanelData
    {
    }
}
