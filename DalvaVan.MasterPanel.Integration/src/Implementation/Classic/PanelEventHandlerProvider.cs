/*
 * Routes incoming messages to event handlers by message id. A static constructor runs once: it
 * creates one instance of each non-abstract IPanelEventHandler type in the executing assembly and
 * registers it under each of its handler keys in a shared concurrent map. GetHandler only reads
 * that map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ace;
using DalvaVan.MasterPanel.Integration.Interfaces.EventData;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic {

    internal class PanelEventHandlerProvider
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private static object _lock = new object();
        static readonly ConcurrentDictionary<string, IPanelEventHandler> _handlerMap;

        static PanelEventHandlerProvider()
        {
            lock (_lock)
            {
                var availableTypes = Assembly.GetExecutingAssembly().GetTypes()
                    .Where(t => false == t.IsAbstract
                            && typeof(IPanelEventHandler).IsAssignableFrom(t)
                        )
                    .ToArray();

                // Activator.CreateInstance needs a public parameterless constructor. A handler
                // type without one makes the type initializer fail, and every later use of the
                // class then throws TypeInitializationException.
                List<IPanelEventHandler> handlers = availableTypes
                        .Select(Activator.CreateInstance)
                        .Cast<IPanelEventHandler>()
                        .ToList();

                _handlerMap = new ConcurrentDictionary<string, IPanelEventHandler>();

                // Populate the state change handler map
                handlers.ForEach(h => h.HandlerKeys.ForEach(hk => _handlerMap[hk] = h));
            }
        }

        public IPanelEventHandler GetHandler(IMessage msg)
        {
            _logger.Debug("Attempting to retrieve IStateChangeHandler for message " + msg.Info.Id);

            IPanelEventHandler handler;
            // An unknown id leaves handler null, which is logged and then returned to the caller.
            _handlerMap.TryGetValue(msg.Info.Id, out handler);

            _logger.Info(handler != null
                ?
                    string.Format("Routing {0} to state change handler {1}", msg.Info.Id, handler.GetType())
                :
                    "Unable to find state change handler for message " + msg.Info.Id);

            return handler;
        }
    }
}
