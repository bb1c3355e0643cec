using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
internal sealed class ResourceStrings
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceMan, null))
        {
            resourceMan = new ResourceManager("EllaVan.PENProvider.PENConfiguration.ResourceStrings", typeof(ResourceStrings).Assembly);
        }
        return resourceMan;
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
        return GetResourceManager().GetString("LocalizedText01", resourceCulture);
    }

    internal static string GetDefaultTemplateText()
    {
        return GetResourceManager().GetString("strbodyData", resourceCulture);
    }

    internal static string GetLocalizedText02()
    {
        return GetResourceManager().GetString("LocalizedText02", resourceCulture);
    }

    internal static string GetLocalizedText03()
    {
        return GetResourceManager().GetString("LocalizedText03", resourceCulture);
    }

    internal static string GetLocalizedText04()
    {
        return GetResourceManager().GetString("LocalizedText04", resourceCulture);
    }

    internal static string GetLocalizedText05()
    {
        return GetResourceManager().GetString("LocalizedText05", resourceCulture);
    }

    internal static Bitmap GetBitmap01()
    {
        object obj = GetResourceManager().GetObject("Bitmap01", resourceCulture);
        return (Bitmap) obj;
    }

    internal static Bitmap GetBitmap02()
    {
        object obj = GetResourceManager().GetObject("Bitmap02", resourceCulture);
        return (Bitmap) obj;
    }

    internal static Bitmap GetBitmap03()
    {
        object obj = GetResourceManager().GetObject("Bitmap03", resourceCulture);
        return (Bitmap) obj;
    }

    internal static string GetLocalizedText06()
    {
        return GetResourceManager().GetString("LocalizedText06", resourceCulture);
    }

    internal static string GetProductName()
    {
        return GetResourceManager().GetString("ProductName", resourceCulture);
    }

    internal static string GetLocalizedText07()
    {
        return GetResourceManager().GetString("LocalizedText07", resourceCulture);
    }

    internal static string GetLocalizedText08()
    {
        return GetResourceManager().GetString("LocalizedText08", resourceCulture);
    }

    internal static string GetLocalizedText09()
    {
        return GetResourceManager().GetString("LocalizedText09", resourceCulture);
    }

    internal static string GetLocalizedText10()
    {
        return GetResourceManager().GetString("LocalizedText10", resourceCulture);
    }

    internal static string GetLocalizedText11()
    {
        return GetResourceManager().GetString("LocalizedText11", resourceCulture);
    }

    internal static string GetLocalizedText12()
    {
        return GetResourceManager().GetString("LocalizedText12", resourceCulture);
    }

    internal static string GetLocalizedText13()
    {
        return GetResourceManager().GetString("LocalizedText13", resourceCulture);
    }

    internal static string GetLocalizedText14()
    {
        return GetResourceManager().GetString("LocalizedText14", resourceCulture);
    }

    internal static string GetFullVersionRequiredMessage()
    {
        return GetResourceManager().GetString("strkey", resourceCulture);
    }

    internal static string GetLocalizedText15()
    {
        return GetResourceManager().GetString("LocalizedText15", resourceCulture);
    }

    internal static string GetMessageCaption()
    {
        return GetResourceManager().GetString("strkey11", resourceCulture);
    }

    internal static string GetLocalizedText16()
    {
        return GetResourceManager().GetString("LocalizedText16", resourceCulture);
    }

    internal static string GetLocalizedText17()
    {
        return GetResourceManager().GetString("LocalizedText17", resourceCulture);
    }

    internal static string GetLocalizedText18()
    {
        return GetResourceManager().GetString("LocalizedText18", resourceCulture);
    }

    internal static string GetLocalizedText19()
    {
        return GetResourceManager().GetString("LocalizedText19", resourceCulture);
    }

    internal static string GetLocalizedText20()
    {
        return GetResourceManager().GetString("LocalizedText20", resourceCulture);
    }
}
