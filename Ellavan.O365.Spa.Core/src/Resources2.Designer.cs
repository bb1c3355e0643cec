/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class Resources2 {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            resourceMan = new global::System.Resources.ResourceManager("Ellavan.O365.Spa.Core.Resources.O365Strings", typeof(Resources2).Assembly);
        }
        return resourceMan;
    }
    
    internal static global::System.Globalization.CultureInfo GetCulture() {
        return resourceCulture;
    }
    
    internal static void SetCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
    
    internal static string TextResource01() {
        return GetResourceManager().GetString("TextResource01", resourceCulture);
    }
    
    internal static string TextResource02() {
        return GetResourceManager().GetString("TextResource02", resourceCulture);
    }
    
    internal static string TextResource03() {
        return GetResourceManager().GetString("TextResource03", resourceCulture);
    }
    
    internal static string TextResource04() {
        return GetResourceManager().GetString("TextResource04", resourceCulture);
    }
    
    internal static string TextResource05() {
        return GetResourceManager().GetString("TextResource05", resourceCulture);
    }
    
    internal static string TextResource06() {
        return GetResourceManager().GetString("TextResource06", resourceCulture);
    }
    
    internal static string TextResource07() {
        return GetResourceManager().GetString("TextResource07", resourceCulture);
    }
    
    internal static string TextResource08() {
        return GetResourceManager().GetString("TextResource08", resourceCulture);
    }
    
    internal static string TextResource09() {
        return GetResourceManager().GetString("TextResource09", resourceCulture);
    }
    
    internal static string TextResource10() {
        return GetResourceManager().GetString("TextResource10", resourceCulture);
    }
    
    internal static string TextResource11() {
        return GetResourceManager().GetString("TextResource11", resourceCulture);
    }
    
    internal static string TextResource12() {
        return GetResourceManager().GetString("TextResource12", resourceCulture);
    }
    
    internal static string TextResource13() {
        return GetResourceManager().GetString("TextResource13", resourceCulture);
    }
    
    internal static string TextResource14() {
        return GetResourceManager().GetString("TextResource14", resourceCulture);
    }
    
    internal static string TextResource15() {
        return GetResourceManager().GetString("TextResource15", resourceCulture);
    }
    
    internal static string TextResource16() {
        return GetResourceManager().GetString("TextResource16", resourceCulture);
    }
    
    internal static string TextResource17() {
        return GetResourceManager().GetString("TextResource17", resourceCulture);
    }
    
    internal static string TextResource18() {
        return GetResourceManager().GetString("TextResource18", resourceCulture);
    }
    
    internal static string TextResource19() {
        return GetResourceManager().GetString("TextResource19", resourceCulture);
    }
    
    internal static string TextResource20() {
        return GetResourceManager().GetString("TextResource20", resourceCulture);
    }
    
    internal static string TextResource21() {
        return GetResourceManager().GetString("TextResource21", resourceCulture);
    }
    
    internal static string TextResource22() {
        return GetResourceManager().GetString("TextResource22", resourceCulture);
    }
    
    internal static string TextResource23() {
        return GetResourceManager().GetString("TextResource23", resourceCulture);
    }
    
    internal static string TextResource24() {
        return GetResourceManager().GetString("TextResource24", resourceCulture);
    }
    
    internal static string TextResource25() {
        return GetResourceManager().GetString("TextResource25", resourceCulture);
    }
    
    internal static string TextResource26() {
        return GetResourceManager().GetString("TextResource26", resourceCulture);
    }
    
    internal static string TextResource27() {
        return GetResourceManager().GetString("TextResource27", resourceCulture);
    }
    
    internal static string TextResource28() {
        return GetResourceManager().GetString("TextResource28", resourceCulture);
    }
    
    internal static string TextResource29() {
        return GetResourceManager().GetString("TextResource29", resourceCulture);
    }
    
    internal static string TextResource30() {
        return GetResourceManager().GetString("TextResource30", resourceCulture);
    }
    
    internal static string TextResource31() {
        return GetResourceManager().GetString("TextResource31", resourceCulture);
    }
    
    internal static string TextResource32() {
        return GetResourceManager().GetString("TextResource32", resourceCulture);
    }
    
    internal static string TextResource33() {
        return GetResourceManager().GetString("TextResource33", resourceCulture);
    }
    
    internal static string TextResource34() {
        return GetResourceManager().GetString("TextResource34", resourceCulture);
    }
    
    internal static string TextResource35() {
        return GetResourceManager().GetString("TextResource35", resourceCulture);
    }
    
    internal static string TextResource36() {
        return GetResourceManager().GetString("TextResource36", resourceCulture);
    }
    
    internal static string TextResource37() {
        return GetResourceManager().GetString("TextResource37", resourceCulture);
    }
    
    internal static string TextResource38() {
        return GetResourceManager().GetString("TextResource38", resourceCulture);
    }
    
    internal static string TextResource39() {
        return GetResourceManager().GetString("TextResource39", resourceCulture);
    }
    
    internal static string TextResource40() {
        return GetResourceManager().GetString("TextResource40", resourceCulture);
    }
    
    internal static string TextResource41() {
        return GetResourceManager().GetString("TextResource41", resourceCulture);
    }
    
    internal static string TextResource42() {
        return GetResourceManager().GetString("TextResource42", resourceCulture);
    }
    
    internal static string TextResource43() {
        return GetResourceManager().GetString("TextResource43", resourceCulture);
    }
    
    internal static string TextResource44() {
        return GetResourceManager().GetString("TextResource44", resourceCulture);
    }
    
    internal static string TextResource45() {
        return GetResourceManager().GetString("TextResource45", resourceCulture);
    }
    
    internal static string TextResource46() {
        return GetResourceManager().GetString("TextResource46", resourceCulture);
    }
    
    internal static string TextResource47() {
        return GetResourceManager().GetString("TextResource47", resourceCulture);
    }
    
    internal static string TextResource48() {
        return GetResourceManager().GetString("TextResource48", resourceCulture);
    }
    
    internal static string TextResource49() {
        return GetResourceManager().GetString("TextResource49", resourceCulture);
    }
    
    internal static string TextResource50() {
        return GetResourceManager().GetString("TextResource50", resourceCulture);
    }
    
    internal static string TextResource51() {
        return GetResourceManager().GetString("TextResource51", resourceCulture);
    }
    
    internal static string TextResource52() {
        return GetResourceManager().GetString("TextResource52", resourceCulture);
    }
    
    internal static string TextResource53() {
        return GetResourceManager().GetString("TextResource53", resourceCulture);
    }
    
    internal static string TextResource54() {
        return GetResourceManager().GetString("TextResource54", resourceCulture);
    }
    
    internal static string TextResource55() {
        return GetResourceManager().GetString("TextResource55", resourceCulture);
    }
}
