[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class ErrorMessages {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal ErrorMessages() {
    }
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringTable.uf(-696836422), typeof(ErrorMessages).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
    
    internal static string ResourceText01() {
        return GetResourceManager().GetString(StringTable.uf(-696836467), resourceCulture);
    }
    
    internal static string ResourceText02() {
        return GetResourceManager().GetString(StringTable.uf(-696836507), resourceCulture);
    }
    
    internal static string ResourceText03() {
        return GetResourceManager().GetString(StringTable.uf(-696836486), resourceCulture);
    }
    
    internal static string ResourceText04() {
        return GetResourceManager().GetString(StringTable.uf(-696836514), resourceCulture);
    }
    
    internal static string ResourceText05() {
        return GetResourceManager().GetString(StringTable.uf(-696836548), resourceCulture);
    }
    
    internal static string ResourceText06() {
        return GetResourceManager().GetString(StringTable.uf(-696836585), resourceCulture);
    }
    
    internal static string ResourceText07() {
        return GetResourceManager().GetString(StringTable.uf(-696836120), resourceCulture);
    }
    
    internal static string ResourceText08() {
        return GetResourceManager().GetString(StringTable.uf(-696836160), resourceCulture);
    }
    
    internal static string ResourceText09() {
        return GetResourceManager().GetString(StringTable.uf(-696836131), resourceCulture);
    }
    
    internal static string ResourceText10() {
        return GetResourceManager().GetString(StringTable.uf(-696836169), resourceCulture);
    }
    
    internal static string ResourceText11() {
        return GetResourceManager().GetString(StringTable.uf(-696836224), resourceCulture);
    }
    
    internal static string ResourceText12() {
        return GetResourceManager().GetString(StringTable.uf(-696836252), resourceCulture);
    }
    
    internal static string ResourceText13() {
        return GetResourceManager().GetString(StringTable.uf(-696836232), resourceCulture);
    }
    
    internal static string ResourceText14() {
        return GetResourceManager().GetString(StringTable.uf(-696836269), resourceCulture);
    }
    
    internal static string ResourceText15() {
        return GetResourceManager().GetString(StringTable.uf(-696836297), resourceCulture);
    }
    
    internal static string ResourceText16() {
        return GetResourceManager().GetString(StringTable.uf(-696836342), resourceCulture);
    }
    
    internal static string ResourceText17() {
        return GetResourceManager().GetString(StringTable.uf(-696837906), resourceCulture);
    }
    
    internal static string ResourceText18() {
        return GetResourceManager().GetString(StringTable.uf(-696837950), resourceCulture);
    }
    
    internal static string ResourceText19() {
        return GetResourceManager().GetString(StringTable.uf(-696837962), resourceCulture);
    }
    
    internal static string ResourceText20() {
        return GetResourceManager().GetString(StringTable.uf(-696837999), resourceCulture);
    }
    
    internal static string ResourceText21() {
        return GetResourceManager().GetString(StringTable.uf(-696838065), resourceCulture);
    }
    
    internal static string ResourceText22() {
        return GetResourceManager().GetString(StringTable.uf(-696838084), resourceCulture);
    }
    
    internal static string ResourceText23() {
        return GetResourceManager().GetString(StringTable.uf(-696838127), resourceCulture);
    }
    
    internal static string ResourceText24() {
        return GetResourceManager().GetString(StringTable.uf(-696837644), resourceCulture);
    }
}
