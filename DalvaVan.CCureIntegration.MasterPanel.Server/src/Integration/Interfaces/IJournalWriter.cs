using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces
{
    /// <summary>
    /// Defines a class that can write the appropriate journal message for a state changed event
    /// </summary>
    public interface IJournalWriter
    {
        /// <summary>
        /// Gets the category of state changed events that this writer supports
        /// </summary>
        StateChangeCategory SupportedCategory { get; }

        /// <summary>
        /// Writes the journal message for the supplied updated panel entity
        /// </summary>
        /// <param name="panelId">Id of the panel that has triggered the state change event</param>
        /// <param name="updatedPanelEntity">The updated panel entity</param>
        void Write(int panelId, IUpdatedPanelEntity updatedPanelEntity);
    }
}
