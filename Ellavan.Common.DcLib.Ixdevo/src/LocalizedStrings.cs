/// <summary>
/// Reads localized strings through a ResourceManager that is created lazily and bound to this
/// class's assembly, with its base name taken from LogStrings.Get. Each GetText method looks up one
/// resource key and passes the culture stored by SetResourceCulture. While that culture is null,
/// ResourceManager uses the current UI culture. The culture lives in a static field, so setting it
/// affects every later lookup on every thread.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class LocalizedStrings {
    
    /// <summary>
    /// The manager is built on the first call to GetResourceManager, and later calls reuse it.
    /// </summary>
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        // Construction happens only when no manager exists yet, so the base name is resolved once
        // per instance.
        if (resourceMan == null) {
            resourceMan = new global::System.Resources.ResourceManager(LogStrings.Get(-1764772363), typeof(LocalizedStrings).Assembly);
        }
        return resourceMan;
    }
    
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    
    /// <summary>
    /// Passing null restores lookups against the current UI culture.
    /// </summary>
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo culture) {
        resourceCulture = culture;
    }
    
    /// <summary>
    /// Like the other GetText methods, this returns null when the key is missing from the culture
    /// and its fallbacks. It throws MissingManifestResourceException when no usable resource set
    /// exists.
    /// </summary>
    internal static string GetTextFh() {
        return GetResourceManager().GetString(LogStrings.Get(-1764772374), resourceCulture);
    }
    
    internal static string GetTextFi() {
        return GetResourceManager().GetString(LogStrings.Get(-1764772399), resourceCulture);
    }
    
    internal static string GetTextFj() {
        return GetResourceManager().GetString(LogStrings.Get(-1764772547), resourceCulture);
    }
    
    internal static string GetTextFk() {
        return GetResourceManager().GetString(LogStrings.Get(-1764772565), resourceCulture);
    }
    
    internal static string GetTextFl() {
        return GetResourceManager().GetString(LogStrings.Get(-1764772591), resourceCulture);
    }
    
    internal static string GetTextFm() {
        return GetResourceManager().GetString(LogStrings.Get(-1764772498), resourceCulture);
    }
    
    internal static string GetTextFn() {
        return GetResourceManager().GetString(LogStrings.Get(-1764772521), resourceCulture);
    }
}
