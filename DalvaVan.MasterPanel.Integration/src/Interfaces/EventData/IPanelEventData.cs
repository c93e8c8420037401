namespace DalvaVan.MasterPanel.Integration.Interfaces.EventData
{
    public enum StateChangeCategory
    {
        Panel, AreaUser, Zone, AreaZone, DGP, RAS, Output, Area
    }

    public interface IPanelEventData
    {
        // ReSharper disable once UnusedMemberInSuper.Global
        // ReSharper disable once UnusedMember.Global
        StateChangeCategory Category { get; }
        string EventMessage { get; }
    }
}
