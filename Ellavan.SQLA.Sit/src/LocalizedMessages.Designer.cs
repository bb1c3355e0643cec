using System.CodeDom.Compiler;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCode()]
internal sealed class LocalizedMessages
{
    static ResourceManager resourceMan;

    static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceMan, null))
        {
            resourceMan = new ResourceManager("Ellavan.SQLA.Sit.Localization.Resources", typeof(LocalizedMessages).Assembly);
        }

        return resourceMan;
    }

    internal static CultureInfo GetCulture()
    {
        return resourceCulture;
    }

    internal static void SetCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static string GetLocalizedText1() => GetResourceManager().GetString("ASSUMED_GRANT_COLUMN", resourceCulture);

    internal static string GetLocalizedText2() => GetResourceManager().GetString("FAILED_GRANT_COLUMN", resourceCulture);

    internal static string GetLocalizedText3() => GetResourceManager().GetString("UNKNOWN_GRANT_COLUMN", resourceCulture);

    internal static string GetLocalizedText4() => GetResourceManager().GetString("COL_PERM_GRANT", resourceCulture);

    internal static string GetLocalizedText5() => GetResourceManager().GetString("NEW_ROW_PERM", resourceCulture);

    internal static string GetLocalizedText6() => GetResourceManager().GetString("NEW_COL_PERM", resourceCulture);
}
