/*
 * Looks up localized strings from the assembly's embedded resources through one lazily created
 * ResourceManager. The resource base name and each entry's key are not written as literals; they
 * are fetched from ResourceStrings.GetString by integer id. Every ResourceTextNN accessor calls
 * GetResourceManager on each lookup and passes the shared resourceCulture field, so a SetCulture
 * call changes the language of all later lookups. While that field is null, ResourceManager falls
 * back to the current thread's CurrentUICulture.
 */
using System.Diagnostics;
using System.Globalization;
using System.Resources;

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class LocalizedStrings {
    
    /// <summary>
    /// Cached manager. It stays null until the first GetResourceManager call creates it, and every
    /// accessor reuses that instance afterwards.
    /// </summary>
    private static global::System.Resources.ResourceManager resourceMan;
    
    /// <summary>
    /// Culture passed to every lookup. It starts null, which makes ResourceManager.GetString use
    /// the thread's CurrentUICulture, and only SetCulture assigns it.
    /// </summary>
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        // The manager is built only on the first call; this null test is what lets later calls
        // return the cached instance.
        if (object.ReferenceEquals(resourceMan, null)) {
            // The base name comes from ResourceStrings by id and is resolved against this class's
            // assembly, so resources are read from the assembly that contains LocalizedStrings.
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(ResourceStrings.GetString(977374766), typeof(LocalizedStrings).Assembly);
            // Assigning from a local means the field is set only after construction succeeds; if
            // the constructor throws, the field stays null and the next call tries again.
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    /// <summary>
    ///   Returns the culture used for resource lookups by this class.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetCulture() {
        // Returns null until SetCulture has been called, and a null here means lookups follow the
        // thread's UI culture.
        return resourceCulture;
    }
    
    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    internal static void SetCulture(global::System.Globalization.CultureInfo culture) {
        // Passing null restores the fallback to the thread's CurrentUICulture. The change reaches
        // every accessor, since each reads this field at call time.
        resourceCulture = culture;
    }
    
    /// <summary>
    /// Each accessor resolves its key through ResourceStrings by id on every call. It returns null
    /// if the resource set has no entry with that key.
    /// </summary>
    internal static string ResourceText01() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977374779), resourceCulture);
    }
    
    internal static string ResourceText02() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977374792), resourceCulture);
    }
    
    internal static string ResourceText03() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977374818), resourceCulture);
    }
    
    internal static string ResourceText04() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977374836), resourceCulture);
    }
    
    internal static string ResourceText05() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977374863), resourceCulture);
    }
    
    internal static string ResourceText06() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977374872), resourceCulture);
    }
    
    internal static string ResourceText07() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977374897), resourceCulture);
    }
    
    internal static string ResourceText08() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977374923), resourceCulture);
    }
    
    internal static string ResourceText09() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977374965), resourceCulture);
    }
    
    /// <summary>
    /// Results are not cached in this class: each call goes back to the ResourceManager, which
    /// keeps its own per-culture resource sets, so calls made after SetCulture return text in the
    /// new culture.
    /// </summary>
    internal static string ResourceText10() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977375013), resourceCulture);
    }
    
    internal static string ResourceText11() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977375043), resourceCulture);
    }
    
    internal static string ResourceText12() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977375062), resourceCulture);
    }
    
    internal static string ResourceText13() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977380224), resourceCulture);
    }
    
    internal static string ResourceText14() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977375077), resourceCulture);
    }
    
    internal static string ResourceText15() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977375089), resourceCulture);
    }
    
    internal static string ResourceText16() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977375106), resourceCulture);
    }
    
    internal static string ResourceText17() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977375122), resourceCulture);
    }
    
    internal static string ResourceText18() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977375133), resourceCulture);
    }
    
    internal static string ResourceText19() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977375159), resourceCulture);
    }
    
    internal static string ResourceText20() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977375164), resourceCulture);
    }
    
    internal static string ResourceText21() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977375187), resourceCulture);
    }
    
    internal static string ResourceText22() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977375205), resourceCulture);
    }
    
    /// <summary>
    /// A missing key yields null rather than an exception, so callers that format or concatenate
    /// the result must allow for null.
    /// </summary>
    internal static string ResourceText23() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371139), resourceCulture);
    }
    
    internal static string ResourceText24() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371162), resourceCulture);
    }
    
    internal static string ResourceText25() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371173), resourceCulture);
    }
    
    internal static string ResourceText26() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371194), resourceCulture);
    }
    
    internal static string ResourceText27() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371217), resourceCulture);
    }
    
    internal static string ResourceText28() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371246), resourceCulture);
    }
    
    internal static string ResourceText29() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371293), resourceCulture);
    }
    
    internal static string ResourceText30() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371333), resourceCulture);
    }
    
    internal static string ResourceText31() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371355), resourceCulture);
    }
    
    internal static string ResourceText32() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371364), resourceCulture);
    }
    
    internal static string ResourceText33() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371397), resourceCulture);
    }
    
    internal static string ResourceText34() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371423), resourceCulture);
    }
    
    /// <summary>
    /// If the base name matches no embedded resource for the culture or any of its fallbacks,
    /// ResourceManager.GetString throws MissingManifestResourceException instead of returning null.
    /// </summary>
    internal static string ResourceText35() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371452), resourceCulture);
    }
    
    internal static string ResourceText36() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371473), resourceCulture);
    }
    
    internal static string ResourceText37() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371486), resourceCulture);
    }
    
    internal static string ResourceText38() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371506), resourceCulture);
    }
    
    internal static string ResourceText39() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371526), resourceCulture);
    }
    
    internal static string ResourceText40() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371546), resourceCulture);
    }
    
    internal static string ResourceText41() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371566), resourceCulture);
    }
    
    internal static string ResourceText42() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371577), resourceCulture);
    }
    
    internal static string ResourceText43() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371590), resourceCulture);
    }
    
    internal static string ResourceText44() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371601), resourceCulture);
    }
    
    /// <summary>
    /// A new entry needs another method of this same shape with its own key id; the class holds no
    /// list of keys to extend.
    /// </summary>
    internal static string ResourceText45() {
        return GetResourceManager().GetString(ResourceStrings.GetString(977371618), resourceCulture);
    }
}
