using System.CodeDom.Compiler;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCode()]
internal sealed class LocalizedLabels
{
    static ResourceManager resourceMan;

    static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceMan, null))
        {
            resourceMan = new ResourceManager("Ellavan.SQLA.Sit.Localization.ResourcesBuiltInId", typeof(LocalizedLabels).Assembly);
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

    internal static string GetLocalizedText1() => GetResourceManager().GetString("NEW_ROW_PERM", resourceCulture);

    internal static string GetLocalizedText2() => GetResourceManager().GetString("NEW_COL_PERM", resourceCulture);
}
