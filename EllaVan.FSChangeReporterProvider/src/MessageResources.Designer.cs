using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), DebuggerNonUserCode]
internal sealed class MessageResources
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;
    internal static ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceMan, null))
        {
            ResourceManager temp = new ResourceManager(EncodedStrings.DecodeString(-606309931), typeof(MessageResources).Assembly);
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
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606309990), resourceCulture);
    }
    internal static string ResourceString02()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310044), resourceCulture);
    }
    internal static string ResourceString03()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310023), resourceCulture);
    }
    internal static string ResourceString04()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310070), resourceCulture);
    }
    internal static string ResourceString05()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310056), resourceCulture);
    }
    internal static string ResourceString06()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310109), resourceCulture);
    }
    internal static string ResourceString07()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310477), resourceCulture);
    }
    internal static string ResourceString08()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310091), resourceCulture);
    }
    internal static string ResourceString09()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310137), resourceCulture);
    }
    internal static string ResourceString10()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310125), resourceCulture);
    }
    internal static string ResourceString11()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310165), resourceCulture);
    }
}
