[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class ResourceStrings {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VmaHost.Properties.Resource", typeof(ResourceStrings).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
    
    internal static string GetText1() {
        return GetResourceManager().GetString("Text1", resourceCulture);
    }
    
    internal static string GetText2() {
        return GetResourceManager().GetString("Text2", resourceCulture);
    }
    
    internal static string GetText3() {
        return GetResourceManager().GetString("Text3", resourceCulture);
    }
    
    internal static string GetText4() {
        return GetResourceManager().GetString("Text4", resourceCulture);
    }
    
    internal static string GetText5() {
        return GetResourceManager().GetString("Text5", resourceCulture);
    }
    
    internal static string GetText6() {
        return GetResourceManager().GetString("Text6", resourceCulture);
    }
    
    internal static string GetText7() {
        return GetResourceManager().GetString("Text7", resourceCulture);
    }
    
    internal static string GetText8() {
        return GetResourceManager().GetString("Text8", resourceCulture);
    }
    
    internal static string GetText9() {
        return GetResourceManager().GetString("Text9", resourceCulture);
    }
    
    internal static string GetText10() {
        return GetResourceManager().GetString("CommonError", resourceCulture);
    }
    
    internal static string GetText11() {
        return GetResourceManager().GetString("Text11", resourceCulture);
    }
    
    internal static string GetText12() {
        return GetResourceManager().GetString("Text12", resourceCulture);
    }
}
