/*
 * Wraps a manual-reset event that starts unsignalled. Once Set, it stays signalled and every wait
 * returns at once until Reset is called.
 */
using System.Threading;

namespace DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors
{
    public class CompletionEvent
    {
        private readonly ManualResetEvent _completed = new ManualResetEvent( false );

        public void Reset()
        {
            _completed.Reset();
        }

        public void Set()
        {
            _completed.Set();
        }

        public void WaitForCompletion()
        {
            _completed.WaitOne();
        }
    }
}
