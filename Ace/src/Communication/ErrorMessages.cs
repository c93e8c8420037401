using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Ace.Communication
{
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ErrorMessages
{
    private static ResourceManager m_resourceManager;
    private static CultureInfo m_resourceCulture;

    internal ErrorMessages()
    {
    }

    internal static ResourceManager GetResourceManager()
    {
        if (m_resourceManager == null)
            m_resourceManager = new ResourceManager(StringTable.Get(-2024297127), typeof(ErrorMessages).Assembly);
        return m_resourceManager;
    }

    internal static CultureInfo GetResourceCulture()
    {
        return m_resourceCulture;
    }

    internal static void SetResourceCulture(CultureInfo culture)
    {
        m_resourceCulture = culture;
    }

    internal static string AlreadyOpened()
    {
        return GetResourceManager().GetString(StringTable.Get(-2024297132), m_resourceCulture);
    }

    internal static string InvalidArgument()
    {
        return GetResourceManager().GetString(StringTable.Get(-2024297114), m_resourceCulture);
    }

    internal static string InvalidCommand()
    {
        return GetResourceManager().GetString(StringTable.Get(-2024297207), m_resourceCulture);
    }

    internal static string NotOpened()
    {
        return GetResourceManager().GetString(StringTable.Get(-2024297188), m_resourceCulture);
    }

    internal static string ajb()
    {
        return GetResourceManager().GetString(StringTable.Get(-2024297180), m_resourceCulture);
    }
}
}
