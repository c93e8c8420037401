/*
 * Base class for handlers that process state-change messages. Each handler declares the message
 * keys it handles and inherits the property helpers of MessageProcessor.
 */
using System.Collections.Generic;
using Ace;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;

namespace DalvaVan.MasterPanel.Integration.MessageProcessors.StateChangeHandlers
{
    internal abstract class PanelEventHandler : MessageProcessor, IPanelEventHandler
    {
        public abstract List<string> HandlerKeys { get; }
        public abstract void HandleStateChange(IMessage message, OnPanelEventData onPanelEventData);
    }
}
