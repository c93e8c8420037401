/*
 * Pairs the event data for a change with the panel data entities that the change affected, in the
 * form that PanelEntityUpdated passes on.
 */
using System.Collections.Generic;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;

namespace DalvaVan.MasterPanel.Integration.Interfaces.UpdatedPanelEntity
{
    public interface IUpdatedPanelEntity
    {
        // ReSharper disable once UnusedMemberInSuper.Global
        IPanelEventData PanelEventData { get; }
        IEnumerable<IPanelData> ChangedEntities { get; }
    }
}
