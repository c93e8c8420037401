/*
 * Logs each exception reported by a device at debug level and then forwards it to a delegate given
 * at construction. With no delegate, the exception is only logged.
 */
using Ace;
using DalvaVan.MasterPanel.Integration.Interfaces;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Listeners
{
    public class ExceptionListener : IExceptionListener
    {
        private readonly ExceptionReceived _handler;

        public ExceptionListener(ExceptionReceived handler)
        {
            _handler = handler;
        }

        public void ExceptionRaised(ISender device, System.Exception exception)
        {
            _log.Debug($"Received exception: handler is {(_handler == null ? "not" : string.Empty)} set. Exception is: {exception}");
            _handler?.Invoke(exception);
        }

        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
    }
}
