/*
 * Gives message-handling classes a lazily created logger and helpers that read typed properties
 * from an Ace message. Each helper checks the property's status first and, when it is not Ok, logs
 * a warning and returns a default instead of throwing.
 */
using Ace;
using NLog;

namespace DalvaVan.MasterPanel.Integration.MessageProcessors
{
    public abstract class MessageProcessor
    {
        #region Props

        private ILogger _log;

        /// <summary>
        /// The logger is named after the runtime type, so each subclass logs under its own full
        /// name.
        /// </summary>
        protected ILogger Log => _log ?? (_log = LogManager.GetLogger(GetType().FullName, GetType()));

        #endregion

        protected string GetStringProperty(IMessage responseMsg, string name, int index = 0)
        {
            // Trailing NUL characters are trimmed, so a padded value such as "AB\0\0" becomes
            // "AB". A missing property yields null.
            return GetProperty<string>(responseMsg, name, index)?.TrimEnd(default(char));
        }

        protected T GetProperty<T>(IMessage responseMsg, string name, int index = 0)
        {
            var status = responseMsg.GetPropertyStatus(name, index);
            if (status != PropertyStatus.Ok)
            {
                Log.Warn($"Unable to retrieve property {name} at index {index} from message. PropertyStatus {status}");
                return default(T);
            }

            Log.Trace($"Retrieving property {name} at index {index}");
            var val = responseMsg.GetProperty(name, index, typeof(T));
            Log.Trace($"Retrieved property {name} at index {index} value is {val ?? "null"}");
            return (T) val;
        }

        /// <summary>
        /// GetProperty&lt;int&gt; returns 0 for an unreadable property, but this returns null, so a
        /// missing value can be told apart from a real zero.
        /// </summary>
        protected int? GetIntOrNullableProperty(IMessage response, string name, int index = 0)
        {
            var status = response.GetPropertyStatus(name, index);
            if (status != PropertyStatus.Ok)
            {
                Log.Warn($"Unable to retrieve int/int? property {name} at index {index} from message. PropertyStatus {status}");
                return null;
            }

            Log.Trace($"Retrieving int/int? property {name} at index {index}");
            var val = response.GetProperty(name, index, typeof (int));
            Log.Trace($"Retrieved int/int? property {name} at index {index}");
            return (int?) val;
        }
    }
}
