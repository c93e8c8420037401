/*
 * Contract for handlers that process an updated panel entity against a panel and return a
 * ProcessResult, each declaring the single state change category it supports.
 */
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces
{
    public interface IStateChangedProcessor
    {
        StateChangeCategory SupportedCategory { get; }

        ProcessResult Process(Objects.MasterPanel panel, IUpdatedPanelEntity updatedPanelEntity);
    }
}
