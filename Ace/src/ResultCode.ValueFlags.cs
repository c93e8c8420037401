internal sealed partial class ResultCode
{
    /// <summary>The directions a message travels: read = panel to host, write = host to panel.</summary>
    [System.Flags]
    internal enum ValueFlags
    {
        None = 0,
        Read = 1,
        Write = 2,
    }
}
