/*
 * A listener handed an exception together with the device it concerns.
 */
using System;

namespace Ace
{
    public interface IExceptionListener : IListener
    {
        void ExceptionRaised(ISender device, Exception exception);
    }
}
