using System.Globalization;
using System.Reflection;
using System.Resources;

/// <summary>
/// A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class ResourceStrings
{
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceMan, null))
        {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ellavan.O365.ExchangeAuditServices.Properties.Resources", typeof(ResourceStrings).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }

    internal static global::System.Globalization.CultureInfo GetCulture()
    {
        return resourceCulture;
    }

    internal static void SetCulture(global::System.Globalization.CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static string GetResourceStringA()
    {
        return GetResourceManager().GetString("ead_domain_requierd", resourceCulture);
    }

    internal static string GetResourceStringB()
    {
        return GetResourceManager().GetString("ead_roles_exception_invalid_user", resourceCulture);
    }

    internal static string GetResourceStringC()
    {
        return GetResourceManager().GetString("ead_roles_exception_invalid_user_s", resourceCulture);
    }

    internal static string GetResourceStringD()
    {
        return GetResourceManager().GetString(StringLookup.GetString(-587405136), resourceCulture);
    }

    internal static string GetResourceStringE()
    {
        return GetResourceManager().GetString("ead_username_requierd", resourceCulture);
    }
}
