/// <summary>
/// Wraps one embedded resource set and hands out its strings, icons and bitmaps. Every accessor
/// resolves its resource key through StringDecoder.LookupString and reads through a single
/// ResourceManager that GetResourceManager creates on first use. Each lookup passes the culture
/// stored by SetCulture, so changing it affects every later call. ParameterValidator,
/// ReportErrorHandler and ReportParameterReader use the format strings and the shared caption from
/// here to build their dialogs and exceptions.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCode]
[global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class LocalizedResources {
    
    /// <summary>
    /// Starts null and is assigned once by GetResourceManager. After that, every accessor shares
    /// this one instance.
    /// </summary>
    private static global::System.Resources.ResourceManager resourceManager;
    
    /// <summary>
    /// Null until SetCulture is called. ResourceManager treats a null culture as the current UI
    /// culture, so lookups follow the thread's UI language until then.
    /// </summary>
    private static global::System.Globalization.CultureInfo resourceCulture;

    /// <summary>
    /// Builds the manager on the first call from a looked-up base name and this class's assembly,
    /// then returns the stored instance on later calls. There is no lock, so two threads calling at
    /// once may each build one, and the last one stored wins.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        // A reference check rather than ==, so an overloaded equality operator cannot change the
        // outcome.
        if (object.ReferenceEquals(resourceManager, null)) {
            global::System.Resources.ResourceManager manager = new global::System.Resources.ResourceManager(StringDecoder.LookupString(-310019610), typeof(LocalizedResources).Assembly);
            resourceManager = manager;
        }
        return resourceManager;
    }

    /// <summary>
    /// Returns only the stored override, which may be null. It does not resolve the culture
    /// actually used.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetCulture() {
        return resourceCulture;
    }

    /// <summary>
    /// Applies to all later accessor calls in the process because the field is static. Strings
    /// already fetched are not refreshed.
    /// </summary>
    internal static void SetCulture(global::System.Globalization.CultureInfo culture) {
        resourceCulture = culture;
    }

    /// <summary>
    /// Like every string accessor below, this returns null when the key exists neither in the
    /// requested culture nor in the neutral resources.
    /// </summary>
    internal static string LocalizedString01() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020056), resourceCulture);
    }

    internal static string LocalizedString02() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020086), resourceCulture);
    }

    internal static string LocalizedString03() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020006), resourceCulture);
    }

    internal static string LocalizedString04() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310019911), resourceCulture);
    }

    /// <summary>
    /// GetObject returns null for an absent key, and the cast keeps that null. A resource of
    /// another type makes the cast throw InvalidCastException.
    /// </summary>
    internal static global::System.Drawing.Icon LocalizedIcon01() {
        object obj = GetResourceManager().GetObject(StringDecoder.LookupString(-310019942), resourceCulture);
        return ((global::System.Drawing.Icon)obj);
    }

    internal static string LocalizedString05() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310019946), resourceCulture);
    }

    internal static string LocalizedString06() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310019854), resourceCulture);
    }

    internal static string LocalizedString07() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310019883), resourceCulture);
    }

    internal static string LocalizedString08() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018260), resourceCulture);
    }

    /// <summary>
    /// Same rules as the icon accessors: an absent resource gives null, and a non-Bitmap resource
    /// makes the cast throw.
    /// </summary>
    internal static global::System.Drawing.Bitmap LocalizedBitmap01() {
        object obj = GetResourceManager().GetObject(StringDecoder.LookupString(-310018304), resourceCulture);
        return ((global::System.Drawing.Bitmap)obj);
    }

    /// <summary>
    /// ParameterValidator formats this with the parameter's display name as argument {0}, so the
    /// stored text needs at most that one placeholder.
    /// </summary>
    internal static string ParameterWarningText() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018177), resourceCulture);
    }

    /// <summary>
    /// ReportErrorHandler formats this with the exception message as argument {0} and shows it in a
    /// Yes/No dialog.
    /// </summary>
    internal static string ContinueConfirmText() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018218), resourceCulture);
    }

    /// <summary>
    /// The key is resolved again on each call, and the icon is whatever GetObject returns for the
    /// current culture.
    /// </summary>
    internal static global::System.Drawing.Icon LocalizedIcon02() {
        object obj = GetResourceManager().GetObject(StringDecoder.LookupString(-310018121), resourceCulture);
        return ((global::System.Drawing.Icon)obj);
    }

    /// <summary>
    /// Plain text lookup with no formatting done here. Any placeholders are filled by the caller.
    /// </summary>
    internal static string LocalizedString11() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018140), resourceCulture);
    }

    /// <summary>
    /// Returns the bitmap as stored, cast directly. A missing entry yields null rather than an
    /// exception.
    /// </summary>
    internal static global::System.Drawing.Bitmap LocalizedBitmap02() {
        object obj = GetResourceManager().GetObject(StringDecoder.LookupString(-310018155), resourceCulture);
        return ((global::System.Drawing.Bitmap)obj);
    }

    internal static global::System.Drawing.Bitmap LocalizedBitmap03() {
        object obj = GetResourceManager().GetObject(StringDecoder.LookupString(-310018056), resourceCulture);
        return ((global::System.Drawing.Bitmap)obj);
    }

    /// <summary>
    /// Shared caption for both the missing-parameter warning and the continue confirmation.
    /// </summary>
    internal static string DialogCaption() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018079), resourceCulture);
    }

    internal static global::System.Drawing.Bitmap LocalizedBitmap04() {
        object obj = GetResourceManager().GetObject(StringDecoder.LookupString(-310018103), resourceCulture);
        return ((global::System.Drawing.Bitmap)obj);
    }

    internal static string LocalizedString13() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018499), resourceCulture);
    }

    internal static string LocalizedString14() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018521), resourceCulture);
    }

    /// <summary>
    /// Icon lookup with the same null-on-absence and throw-on-wrong-type behaviour as the other
    /// icon accessors.
    /// </summary>
    internal static global::System.Drawing.Icon LocalizedIcon03() {
        object obj = GetResourceManager().GetObject(StringDecoder.LookupString(-310033357), resourceCulture);
        return ((global::System.Drawing.Icon)obj);
    }

    internal static global::System.Drawing.Icon LocalizedIcon04() {
        object obj = GetResourceManager().GetObject(StringDecoder.LookupString(-310018448), resourceCulture);
        return ((global::System.Drawing.Icon)obj);
    }

    /// <summary>
    /// ReportParameterReader formats this with the directory name as {0} and the server URL as {1}
    /// before throwing ReportServerItemNotFoundException.
    /// </summary>
    internal static string ItemNotFoundText() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018460), resourceCulture);
    }

    /// <summary>
    /// Another direct icon cast. Callers should allow for null when the resource is absent.
    /// </summary>
    internal static global::System.Drawing.Icon LocalizedIcon05() {
        object obj = GetResourceManager().GetObject(StringDecoder.LookupString(-310018370), resourceCulture);
        return ((global::System.Drawing.Icon)obj);
    }

    internal static string LocalizedString16() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018388), resourceCulture);
    }

    /// <summary>
    /// Follows the same culture override as the other accessors, falling back through parent
    /// cultures to neutral resources.
    /// </summary>
    internal static global::System.Drawing.Icon LocalizedIcon06() {
        object obj = GetResourceManager().GetObject(StringDecoder.LookupString(-310018420), resourceCulture);
        return ((global::System.Drawing.Icon)obj);
    }

    /// <summary>
    /// Icon accessor that does no caching of its own. Repeated calls go back to the ResourceManager
    /// each time.
    /// </summary>
    internal static global::System.Drawing.Icon LocalizedIcon07() {
        object obj = GetResourceManager().GetObject(StringDecoder.LookupString(-310018425), resourceCulture);
        return ((global::System.Drawing.Icon)obj);
    }

    internal static string LocalizedString17() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018314), resourceCulture);
    }

    internal static string LocalizedString18() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018348), resourceCulture);
    }

    /// <summary>
    /// String lookup that depends only on the looked-up key and resourceCulture. It has no other
    /// state.
    /// </summary>
    internal static string LocalizedString19() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018754), resourceCulture);
    }

    internal static string LocalizedString20() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018778), resourceCulture);
    }

    internal static string LocalizedString21() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018689), resourceCulture);
    }

    internal static string LocalizedString22() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018721), resourceCulture);
    }

    internal static string LocalizedString23() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018638), resourceCulture);
    }

    internal static string LocalizedString24() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018666), resourceCulture);
    }

    internal static string LocalizedString25() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018563), resourceCulture);
    }

    internal static string LocalizedString26() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018599), resourceCulture);
    }

    internal static string LocalizedString27() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310019009), resourceCulture);
    }

    internal static string LocalizedString28() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310019059), resourceCulture);
    }

    internal static string LocalizedString29() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018963), resourceCulture);
    }

    /// <summary>
    /// Like its neighbours, this can return null, so callers that format or display the text must
    /// handle that case.
    /// </summary>
    internal static string LocalizedString30() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018995), resourceCulture);
    }

    internal static string LocalizedString31() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018895), resourceCulture);
    }

    internal static string LocalizedString32() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018915), resourceCulture);
    }

    internal static string LocalizedString33() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018823), resourceCulture);
    }

    internal static string LocalizedString34() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310018852), resourceCulture);
    }

    internal static string LocalizedString35() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021324), resourceCulture);
    }

    internal static string LocalizedString36() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021355), resourceCulture);
    }

    internal static string LocalizedString37() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021277), resourceCulture);
    }

    internal static string LocalizedString38() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021310), resourceCulture);
    }

    internal static string LocalizedString39() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021204), resourceCulture);
    }

    internal static string LocalizedString40() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021235), resourceCulture);
    }

    internal static string LocalizedString41() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021143), resourceCulture);
    }

    internal static string LocalizedString42() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021161), resourceCulture);
    }

    /// <summary>
    /// A text resource fetched by key. Its meaning and any placeholders are set by the resource
    /// file, not by this method.
    /// </summary>
    internal static string LocalizedString43() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021579), resourceCulture);
    }

    internal static string LocalizedString44() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021613), resourceCulture);
    }

    internal static string LocalizedString45() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021519), resourceCulture);
    }

    internal static string LocalizedString46() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021537), resourceCulture);
    }

    internal static string LocalizedString47() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021443), resourceCulture);
    }

    internal static string LocalizedString48() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021477), resourceCulture);
    }

    internal static string LocalizedString49() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021493), resourceCulture);
    }

    internal static string LocalizedString50() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021406), resourceCulture);
    }

    internal static string LocalizedString51() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021436), resourceCulture);
    }

    internal static string LocalizedString52() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021841), resourceCulture);
    }

    internal static string LocalizedString53() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021888), resourceCulture);
    }

    internal static string LocalizedString54() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021779), resourceCulture);
    }

    /// <summary>
    /// Returns the localized string for the looked-up key. Nothing here trims or validates the
    /// result.
    /// </summary>
    internal static string LocalizedString55() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021701), resourceCulture);
    }

    internal static string LocalizedString56() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021722), resourceCulture);
    }

    internal static string LocalizedString57() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021756), resourceCulture);
    }

    internal static string LocalizedString58() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021651), resourceCulture);
    }

    internal static string LocalizedString59() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021688), resourceCulture);
    }

    internal static string LocalizedString60() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310022102), resourceCulture);
    }

    internal static string LocalizedString61() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310022123), resourceCulture);
    }

    internal static string LocalizedString62() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310022037), resourceCulture);
    }

    internal static string LocalizedString63() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310022072), resourceCulture);
    }

    internal static string LocalizedString64() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021980), resourceCulture);
    }

    internal static string LocalizedString65() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310022014), resourceCulture);
    }

    internal static string LocalizedString66() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021916), resourceCulture);
    }

    /// <summary>
    /// Text lookup that honours the culture set through SetCulture, or the UI culture when that is
    /// null.
    /// </summary>
    internal static string LocalizedString67() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021951), resourceCulture);
    }

    internal static string LocalizedString68() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020328), resourceCulture);
    }

    internal static string LocalizedString69() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020350), resourceCulture);
    }

    internal static string LocalizedString70() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020252), resourceCulture);
    }

    internal static string LocalizedString71() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020287), resourceCulture);
    }

    internal static string LocalizedString72() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020192), resourceCulture);
    }

    internal static string LocalizedString73() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020099), resourceCulture);
    }

    internal static string LocalizedString74() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020148), resourceCulture);
    }

    /// <summary>
    /// Last string accessor. Like the rest, it resolves the manager lazily, so it works even if
    /// called before any other accessor.
    /// </summary>
    internal static string LocalizedString75() {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020575), resourceCulture);
    }
}
