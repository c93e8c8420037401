/*
 * End-of-sync marker whose status is fixed when it is constructed.
 */
using System.Threading;

namespace DalvaVan.MasterPanel.Integration.Interfaces.PanelData
{
    public class SyncCompletePanelData : IPanelData
    {
        public enum SyncCompleteStatus
        {
            Successful,
            Failed,
            Cancelled
        }

        /// <summary>
        /// Cancellation outranks the success flag: a cancelled token gives Cancelled even when
        /// successful is true. Otherwise the flag picks Successful or Failed.
        /// </summary>
        public SyncCompletePanelData(bool successful, CancellationToken token)
        {
            CompletionStatus = token.IsCancellationRequested ?
                SyncCompleteStatus.Cancelled :
                (successful ?
                    SyncCompleteStatus.Successful :
                    SyncCompleteStatus.Failed);
        }

        public SyncCompleteStatus CompletionStatus { get; }
    }
}
