using System.IO;

internal sealed partial class SecureChannelSession
{
    /// <summary>
    /// A request still waiting when the channel is detached ends with an I/O error.
    /// </summary>
    private static void AbortPendingRequest(object request)
    {
        ((KeepAliveTimer)request).Fail(new IOException(ErrorMessages.ResourceText17()));
    }
}
