using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal sealed class Resources2 {
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager() {
        if (resourceMan == null) {
            resourceMan = new ResourceManager("Ellavan.Common.Sit.UI.Properties.Resources", typeof(Resources2).Assembly);
        }
        return resourceMan;
    }

    internal static CultureInfo GetResourceCulture() {
        return resourceCulture;
    }

    internal static void SetResourceCulture(CultureInfo culture) {
        resourceCulture = culture;
    }

    internal static string GetErrorText() {
        return GetResourceManager().GetString("tarball_x86", resourceCulture);
    }

    internal static string GetWarningText() {
        return GetResourceManager().GetString("tarball_x64", resourceCulture);
    }

    internal static string GetInfoText() {
        return GetResourceManager().GetString("keytool.exe", resourceCulture);
    }
}
