/*
 * The runtime's names for the four getters of the message side's ResourceStrings (GetText1..4 in
 * the order of their resource names). Resource and key names stay hidden behind StringTable.
 */
using System.Resources;

internal sealed partial class ResourceStrings
{
    internal static string GetErrorMessage()
    {
        return Lookup(868786038);
    }

    internal static string GetInfoMessage()
    {
        return Lookup(868786079);
    }

    internal static string GetStatusMessage()
    {
        return Lookup(868786111);
    }

    internal static string GetWarningMessage()
    {
        return Lookup(868786083);
    }

    private static string Lookup(int id)
    {
        return new ResourceManager(StringTable.sp(868785985), typeof(ResourceStrings).Assembly).GetString(StringTable.sp(id));
    }
}
