/*
 * Passes communication channel errors on to a delegate given at construction. Each error is logged
 * first, and its exception object and terminating flag are handed over; data events are ignored.
 */
using Ace;
using DalvaVan.MasterPanel.Integration.Interfaces;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Listeners
{
    public class CommsChannelListener : ICommunicationChannelListener
    {
        private CommsChannelError _handler;

        public CommsChannelListener(CommsChannelError handler)
        {
            _handler = handler;
        }

        public void OnData(object sender, CommunicationChannelDataReceivedEventArgs eventArgs)
        {
            // override not required for this application
        }

        /// <summary>
        /// The handler may be null. In that case the error is only logged at debug level.
        /// </summary>
        public void OnError(object sender, System.UnhandledExceptionEventArgs eventArgs)
        {
            _log.Debug(
                $"Received error on comms channel listener. Exception object: {eventArgs.ExceptionObject} IsTerminating: {eventArgs.IsTerminating}");
            _handler?.Invoke(eventArgs.ExceptionObject, eventArgs.IsTerminating);
        }

        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
    }
}
