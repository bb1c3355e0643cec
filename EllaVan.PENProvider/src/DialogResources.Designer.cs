using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
internal sealed class DialogResources
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceMan, null))
            resourceMan = new ResourceManager("EllaVan.PENProvider.PENConfiguration.ProviderLocalization", typeof(DialogResources).Assembly);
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

    internal static string GetDialogText01()
    {
        return GetResourceManager().GetString("InstallTitle", resourceCulture);
    }

    internal static string GetDialogText02()
    {
        return GetResourceManager().GetString("DlgTitle", resourceCulture);
    }

    internal static Icon GetIcon01()
    {
        object obj = GetResourceManager().GetObject("IDI_LOGO", resourceCulture);
        return ((Icon)(obj));
    }

    internal static string GetDialogText03()
    {
        return GetResourceManager().GetString("Company", resourceCulture);
    }

    internal static string GetDialogText04()
    {
        return GetResourceManager().GetString("DescriptionNotifierForChangeReporter", resourceCulture);
    }

    internal static string GetErrorTitle()
    {
        return GetResourceManager().GetString("iconfilename", resourceCulture);
    }

    internal static Icon GetIcon02()
    {
        object obj = GetResourceManager().GetObject("IDI_ALERT", resourceCulture);
        return ((Icon)(obj));
    }

    internal static string GetDialogText05()
    {
        return GetResourceManager().GetString("ProductName", resourceCulture);
    }

    internal static string GetDialogText06()
    {
        return GetResourceManager().GetString("DialogText06", resourceCulture);
    }

    internal static Icon GetIcon03()
    {
        object obj = GetResourceManager().GetObject("DefaultIcon", resourceCulture);
        return ((Icon)(obj));
    }

    internal static string GetDialogText07()
    {
        return GetResourceManager().GetString("ProductFolderDefault", resourceCulture);
    }

    internal static string GetDialogText08()
    {
        return GetResourceManager().GetString("registryKey", resourceCulture);
    }

    internal static string GetDialogText09()
    {
        return GetResourceManager().GetString("KeyData", resourceCulture);
    }

    internal static string GetDialogText10()
    {
        return GetResourceManager().GetString("SubKey", resourceCulture);
    }

    internal static string GetDialogText11()
    {
        return GetResourceManager().GetString("ProductVersion", resourceCulture);
    }

    internal static string GetDialogText12()
    {
        return GetResourceManager().GetString("ProviderID", resourceCulture);
    }

    internal static string GetDialogText13()
    {
        return GetResourceManager().GetString("ProgVersion", resourceCulture);
    }

    internal static string GetDialogText14()
    {
        return GetResourceManager().GetString("DescriptionNotifierForChangeReporterDefault", resourceCulture);
    }

    internal static string GetDialogText15()
    {
        return GetResourceManager().GetString("strErrorRootReportPath", resourceCulture);
    }

    internal static string GetDialogText16()
    {
        return GetResourceManager().GetString("registrykeyDefault", resourceCulture);
    }

    internal static string GetDialogText17()
    {
        return GetResourceManager().GetString("KeyDataDefault", resourceCulture);
    }

    internal static string GetDialogText18()
    {
        return GetResourceManager().GetString("strkey", resourceCulture);
    }

    internal static string GetDialogText19()
    {
        return GetResourceManager().GetString("strerrorHref", resourceCulture);
    }
}
