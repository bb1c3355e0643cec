using System.Globalization;
using System.Resources;

[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[System.Diagnostics.DebuggerNonUserCode]
internal sealed class LocalizedStrings
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (resourceMan == null)
        {
            resourceMan = new ResourceManager("LocalizedStrings", typeof(LocalizedStrings).Assembly);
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

    internal static string GetLegacyTaskNameOne()
    {
        return GetResourceManager().GetString("LegacyTaskNameOne", resourceCulture);
    }

    internal static string GetLegacyTaskNameTwo()
    {
        return GetResourceManager().GetString("LegacyTaskNameTwo", resourceCulture);
    }

    internal static string GetDisplayMessage()
    {
        return GetResourceManager().GetString("DisplayMessage", resourceCulture);
    }

    internal static string GetErrorMessage()
    {
        return GetResourceManager().GetString("ErrorMessage", resourceCulture);
    }

    internal static string GetWarningMessage()
    {
        return GetResourceManager().GetString("WarningMessage", resourceCulture);
    }

    internal static string GetInfoMessage()
    {
        return GetResourceManager().GetString("InfoMessage", resourceCulture);
    }

    internal static string GetCancelMessage()
    {
        return GetResourceManager().GetString("CancelMessage", resourceCulture);
    }

    internal static string GetTaskNameFormat()
    {
        return GetResourceManager().GetString("TaskNameFormat", resourceCulture);
    }
}
