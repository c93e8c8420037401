/*
 * Base class for per-command state. It records the success flag, fills itself from a reply, and
 * reuses the property readers of MessageProcessor.
 */
using Ace;
using System;

namespace DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors
{
    public abstract class CommandStateObject : MessageProcessor, ICommandStateObject
    {
        #region Const

        protected const string StatusMessage = "status";

        #endregion
        
        public bool Result { get; set; }
        public virtual bool CanBuildRequest() =>  true;
        public abstract bool SetFromMessage(IMessage msg);
        protected bool IsStatusMessage(IMessage response) => response.Info.Id == StatusMessage;

        /// <summary>
        /// Throws ArgumentException for any reply that is not a status message. A missing code
        /// property reads as 0 through GetProperty and is cast without any check.
        /// </summary>
        protected StatusMessageCode GetStatusMessageCode(IMessage response)
        {
            if (response.Info.Id != StatusMessage)
            {
                throw new ArgumentException("Response is not a status message");
            }

            return (StatusMessageCode) GetProperty<int>(response, "code");
        }
    }
}
