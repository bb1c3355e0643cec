using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), DebuggerNonUserCode]
internal sealed class StringResources
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;
    internal static ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceMan, null))
        {
            ResourceManager temp = new ResourceManager(EncodedStrings.DecodeString(-606307888), typeof(StringResources).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    internal static CultureInfo GetCulture()
    {
        return resourceCulture;
    }
    internal static void SetCulture(CultureInfo value)
    {
        resourceCulture = value;
    }
    internal static string ResourceString01()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606307946), resourceCulture);
    }
    internal static string ResourceString02()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606307988), resourceCulture);
    }
    internal static string ResourceString03()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606308024), resourceCulture);
    }
    internal static string ResourceString04()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606308012), resourceCulture);
    }
    internal static string ResourceString05()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606308042), resourceCulture);
    }
    internal static string ResourceString06()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606308080), resourceCulture);
    }
    internal static string ResourceString07()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606308069), resourceCulture);
    }
    internal static string ResourceString08()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606308116), resourceCulture);
    }
    internal static string ResourceString09()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606308098), resourceCulture);
    }
    internal static string ResourceString10()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606308182), resourceCulture);
    }
    internal static string ResourceString11()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606308205), resourceCulture);
    }
    internal static string ResourceString12()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606308287), resourceCulture);
    }
    internal static string ResourceString13()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606308257), resourceCulture);
    }
    internal static string ResourceString14()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606308301), resourceCulture);
    }
    internal static string ResourceString15()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606308334), resourceCulture);
    }
}
