/*
 * Receives messages as an event listener and hands each one to a background task. There the
 * handler registered for the message's id is looked up and given the message along with the
 * callback passed to the constructor. Received returns at once, so callers never wait on handling,
 * and the handler map is shared by every listener.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Ace;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic
{
    class PanelEventListener : IEventListener
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        private readonly OnPanelEventData _handler;
        private readonly PanelEventHandlerProvider _handlerProvider;
        public PanelEventListener(OnPanelEventData handler)
        {
            _handler = handler;
            _handlerProvider = new PanelEventHandlerProvider();
        }

        public bool Received(ISender device, IMessage message)
        {
            _logger.Info("Received message " + message.Info.Id);

            // Each message gets its own task, so handling of separate messages may overlap or
            // finish out of arrival order.
            Task.Run(() =>
            {
                Thread.Sleep(100);

                var eventHandler = _handlerProvider.GetHandler(message);

                // Handler exceptions are caught and logged here, since nothing awaits the task to
                // observe them.
                try
                {
                    if (eventHandler != null)
                    {
                        eventHandler.HandleStateChange(message, _handler);
                    }
                    else
                    {
                        _logger.Info("No handler available for message " + message.Info.Id);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Exception thrown handling received message " + message.Info.Id);
                }
            });

            // Return true to indicate caller should not process this message further

            return true;
        }
    }
}
