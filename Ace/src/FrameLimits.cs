/// <summary>
/// Highest RAS and DGP codes a panel accepts in a service frame.
/// </summary>
internal sealed class FrameLimits
{
    private readonly int maxRasCodes;
    private readonly int maxDgpCodes;

    internal FrameLimits(int maxRasCodes, int maxDgpCodes)
    {
        this.maxRasCodes = maxRasCodes;
        this.maxDgpCodes = maxDgpCodes;
    }

    internal int MaxRasCodes
    {
        get { return maxRasCodes; }
    }

    internal int MaxDgpCodes
    {
        get { return maxDgpCodes; }
    }
}
