using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class LocalizedStrings
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceManager, null))
        {
            ResourceManager manager = new ResourceManager(StringDecoder.LookupString(-310020795), typeof(LocalizedStrings).Assembly);
            resourceManager = manager;
        }
        return resourceManager;
    }

    internal static CultureInfo GetResourceCulture()
    {
        return resourceCulture;
    }

    internal static void SetResourceCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static string GetLocalizedText01()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020726), resourceCulture);
    }

    internal static string GetLocalizedText02()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020630), resourceCulture);
    }

    internal static string GetLocalizedText03()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020671), resourceCulture);
    }

    internal static string GetLocalizedText04()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021073), resourceCulture);
    }

    internal static string GetLocalizedText05()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021117), resourceCulture);
    }

    internal static string GetLocalizedText06()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021009), resourceCulture);
    }

    internal static string GetLocalizedText07()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310021056), resourceCulture);
    }

    internal static string GetLocalizedText08()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020962), resourceCulture);
    }

    internal static string GetLocalizedText09()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310020886), resourceCulture);
    }

    internal static string GetLocalizedText10()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310047944), resourceCulture);
    }

    internal static string GetLocalizedText11()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310047980), resourceCulture);
    }

    internal static string GetLocalizedText12()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310047894), resourceCulture);
    }

    internal static string GetLocalizedText13()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310047923), resourceCulture);
    }

    internal static string GetLocalizedText14()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310047835), resourceCulture);
    }

    internal static string GetLocalizedText15()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310047745), resourceCulture);
    }

    internal static string GetLocalizedText16()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310047778), resourceCulture);
    }

    internal static string GetLocalizedText17()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310048208), resourceCulture);
    }

    internal static string GetLocalizedText18()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310048240), resourceCulture);
    }

    internal static string GetLocalizedText19()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310048143), resourceCulture);
    }

    internal static string GetLocalizedText20()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310048172), resourceCulture);
    }

    internal static string GetLocalizedText21()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310048075), resourceCulture);
    }

    internal static string GetLocalizedText22()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310048100), resourceCulture);
    }

    internal static string GetLocalizedText23()
    {
        return GetResourceManager().GetString(StringDecoder.LookupString(-310048004), resourceCulture);
    }

    internal static Bitmap GetLocalizedBitmap()
    {
        object bitmap = GetResourceManager().GetObject(StringDecoder.LookupString(-310048044), resourceCulture);
        return (Bitmap)bitmap;
    }
}
