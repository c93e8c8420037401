/*
 * The program's hidden-string accessor, shared by the runtime and message parts (each calls it by
 * its own member names). The table itself is not part of this source: every id is handed back as
 * an opaque token ("#" and the id), never as text, so callers that compare or look up strings get a
 * stable key. Ace.csproj embeds the empty resource sets under the tokens of their hidden names.
 */
using System.Globalization;

internal static class StringTable
{
    internal static string Get(int id)
    {
        return "#" + id.ToString(CultureInfo.InvariantCulture);
    }

    internal static string uf(int id)
    {
        return Get(id);
    }

    internal static string GetString(int id)
    {
        return Get(id);
    }

    internal static string sp(int id)
    {
        return Get(id);
    }
}
