using System.Globalization;
using System.Resources;

/// <summary>
/// A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class ExchangeResources
{
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceMan, null))
        {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringLookup.GetString(-587399331), typeof(ExchangeResources).Assembly);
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
        return GetResourceManager().GetString(StringLookup.GetString(-587399342), resourceCulture);
    }

    internal static string GetResourceStringB()
    {
        return GetResourceManager().GetString(StringLookup.GetString(-587399366), resourceCulture);
    }

    internal static string GetResourceStringC()
    {
        return GetResourceManager().GetString(StringLookup.GetString(-587399418), resourceCulture);
    }

    internal static string GetResourceStringD()
    {
        return GetResourceManager().GetString(StringLookup.GetString(-587399406), resourceCulture);
    }

    internal static string GetResourceStringE()
    {
        return GetResourceManager().GetString(StringLookup.GetString(-587399432), resourceCulture);
    }

    internal static string GetResourceStringF()
    {
        return GetResourceManager().GetString(StringLookup.GetString(-587399485), resourceCulture);
    }

    internal static string GetResourceStringG()
    {
        return GetResourceManager().GetString(StringLookup.GetString(-587399470), resourceCulture);
    }

    internal static string GetResourceStringH()
    {
        return GetResourceManager().GetString(StringLookup.GetString(-587399494), resourceCulture);
    }

    internal static string GetResourceStringI()
    {
        return GetResourceManager().GetString(StringLookup.GetString(-587399546), resourceCulture);
    }
}
