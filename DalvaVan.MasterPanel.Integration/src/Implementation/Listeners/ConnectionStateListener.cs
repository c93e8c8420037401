/*
 * Turns repeated online and offline reports from a device into change notifications. It remembers
 * the last state it passed on and forwards only transitions, mapped to Connected or Disconnected,
 * to the handler given at construction.
 */
using Ace;
using DalvaVan.MasterPanel.Integration.Interfaces;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Listeners
{
    public class ConnectionStateListener : IConnectionStateListener
    {
        private readonly ConnectionStatusChanged _handler;
        /// <summary>
        /// This is null until the first report and again after Reset, so the next report after
        /// either is always forwarded.
        /// </summary>
        private bool? _previous;

        public ConnectionStateListener(ConnectionStatusChanged handler)
        {
            _handler = handler;
        }

        public MasterPanelCommSettings CommSettings { get; set; }

        public void Reset()
        {
            _previous = null;
        }

        public void ConnectionState(ISender device, bool online)
        {
            _log.Debug($"Received online state {online} from {CommSettings}");
            // Example: reports of true, true, false forward Connected and then Disconnected; the
            // second true is dropped.
            if (_previous != null && online == _previous)
            {
                return;
            }

            _previous = online;
            _log.Debug(
                $"Propagating online state {online} to handler for device {CommSettings}. _previous is now {_previous}.");
            _handler?.Invoke(FromOnline(online));
        }

        private static ConnectionStatus FromOnline(bool online)
        {
            return !online ? ConnectionStatus.Disconnected : ConnectionStatus.Connected;
        }

        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
    }
}
