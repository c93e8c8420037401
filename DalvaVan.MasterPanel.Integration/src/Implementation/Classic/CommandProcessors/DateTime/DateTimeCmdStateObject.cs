/*
 * Holds the optional time to send to the panel and judges the replies. A request can always be
 * built, a status message succeeds only on ACK, and any other message counts as success.
 */
using System;
using Ace;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DateTime
{
    public class DateTimeCmdStateObject : CommandStateObject
    {
        #region Constructors
        #endregion

        #region Public Methods
        public override bool CanBuildRequest()
        {
            return true;
        }

        public override bool SetFromMessage(IMessage msg)
        {
            if (IsStatusMessage(msg))
            {
                StatusMessageCode statusCode = GetStatusMessageCode(msg);
                Log.Info($"Received Status response. Code is {statusCode}");
                return statusCode == StatusMessageCode.ACK;
            }

            return true;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Null means the processor substitutes local time when it builds the request.
        /// </summary>
        public Nullable<System.DateTime> DateTime { get; set; }
        #endregion
    }
}
