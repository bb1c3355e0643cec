using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
public sealed class LocalizedStrings
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    public static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
            resourceManager = new ResourceManager("NomadBackendCore.ServicesLogon.LogonErrorMessages", typeof(LocalizedStrings).Assembly);

        return resourceManager;
    }
    
    public static CultureInfo GetResourceCulture()
    {
      return resourceCulture;
    }
    
    public static void SetResourceCulture(CultureInfo culture)
    {
      resourceCulture = culture;
    }
    
    public static string GetLocalizedStringOne()
    {
      return GetResourceManager().GetString("InvalidCredentialsError", resourceCulture);
    }
    
    public static string GetLocalizedStringTwo()
    {
      return GetResourceManager().GetString("LockedAccountError", resourceCulture);
    }

    public static string GetLocalizedStringThree()
    {
        return GetResourceManager().GetString("ExpiredPasswordError", resourceCulture);
    }

    public static string GetLocalizedStringFour()
    {
        return GetResourceManager().GetString("InvalidUserNameFormatError", resourceCulture);
    }
}
