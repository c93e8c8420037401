/*
 * Requests DGP records from the panel by giving the StartEndRequestCmdProcessor base the command
 * name dgp:request; the replies are interpreted by DGPRequestCmdStateObject.
 */
using Ace;
using Ace.Ats;
using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.DGP
{
    public class DGPRequestCmdProcessor : StartEndRequestCmdProcessor<DGPRequestCmdStateObject>
    {
        #region PublicFields
        #endregion

        #region Constructors
        public DGPRequestCmdProcessor(AtsClassicPanel panel, IMessageFactory msgFactory) : base(panel, msgFactory)
        {
        }
        #endregion

        #region Private/Protected Properties
        /// <summary>
        /// Supplies this class's logger to the base, so its entries are tagged with this type.
        /// </summary>
        protected override ILogger Logger => _log;
        #endregion

        #region Private/Protected Fields
        /// <summary>
        /// Read by the base class to name the outgoing request.
        /// </summary>
        protected override string RequestCommand => RequestCmd;
        #endregion

        #region Constants, Readonly
        private const string RequestCmd = "dgp:request";
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        #endregion

        #region Public Methods
        #endregion

        #region Private/Protected Methods
        #endregion
    }
}
