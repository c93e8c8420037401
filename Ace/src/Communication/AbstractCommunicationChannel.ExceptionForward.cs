using System;

namespace Ace.Communication
{
    public abstract partial class AbstractCommunicationChannel
    {
        private sealed partial class ExceptionForward
        {
            /// <summary>
            /// Runs on the thread pool and hands the failure to the listener captured when it was
            /// queued.
            /// </summary>
            public void Forward(object state)
            {
                Listener.OnError(Channel, new UnhandledExceptionEventArgs(Exception, false));
            }
        }
    }
}
