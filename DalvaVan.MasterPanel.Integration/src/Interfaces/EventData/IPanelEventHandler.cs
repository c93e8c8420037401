/*
 * A handler lists the keys it handles and reports state changes found in a message through the
 * supplied callback.
 */
using System.Collections.Generic;
using Ace;

namespace DalvaVan.MasterPanel.Integration.Interfaces.EventData
{
    internal delegate void OnPanelEventData(IPanelEventData panelPanelEventData);

    internal interface IPanelEventHandler
    {
        List<string> HandlerKeys { get; }
        void HandleStateChange(IMessage message, OnPanelEventData onPanelEventData);
    }
}
