using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), DebuggerNonUserCode]
internal sealed class AppResources
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;
    internal static ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceMan, null))
        {
            ResourceManager temp = new ResourceManager(EncodedStrings.DecodeString(-606311155), typeof(AppResources).Assembly);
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
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606311217), resourceCulture);
    }
    internal static Icon ResourceIcon01()
    {
        object obj = GetResourceManager().GetObject(EncodedStrings.DecodeString(-606311245), resourceCulture);
        return ((Icon)(obj));
    }
    internal static string ResourceString02()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606311294), resourceCulture);
    }
    internal static string ResourceString03()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606311275), resourceCulture);
    }
    internal static string ResourceString04()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606311320), resourceCulture);
    }
    internal static Icon ResourceIcon02()
    {
        object obj = GetResourceManager().GetObject(EncodedStrings.DecodeString(-606311299), resourceCulture);
        return ((Icon)(obj));
    }
    internal static Icon ResourceIcon03()
    {
        object obj = GetResourceManager().GetObject(EncodedStrings.DecodeString(-606311348), resourceCulture);
        return ((Icon)(obj));
    }
    internal static string ResourceString05()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606311335), resourceCulture);
    }
    internal static string ResourceString06()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606311372), resourceCulture);
    }
    internal static string ResourceString07()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606311404), resourceCulture);
    }
    internal static string ResourceString08()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310416), resourceCulture);
    }
    internal static string ResourceString09()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310437), resourceCulture);
    }
    internal static string ResourceString10()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310477), resourceCulture);
    }
    internal static string ResourceString11()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310523), resourceCulture);
    }
    internal static string ResourceString12()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310546), resourceCulture);
    }
    internal static string ResourceString13()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310568), resourceCulture);
    }
    internal static string ResourceString14()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310597), resourceCulture);
    }
    internal static string ResourceString15()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310635), resourceCulture);
    }
    internal static string ResourceString16()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310673), resourceCulture);
    }
    internal static string ResourceString17()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310718), resourceCulture);
    }
    internal static string ResourceString18()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310695), resourceCulture);
    }
    internal static string ResourceString19()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310728), resourceCulture);
    }
    internal static string ResourceString20()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310762), resourceCulture);
    }
    internal static string ResourceString21()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310843), resourceCulture);
    }
    internal static Icon ResourceIcon04()
    {
        object obj = GetResourceManager().GetObject(EncodedStrings.DecodeString(-606310860), resourceCulture);
        return ((Icon)(obj));
    }
    internal static Icon ResourceIcon05()
    {
        object obj = GetResourceManager().GetObject(EncodedStrings.DecodeString(-606310849), resourceCulture);
        return ((Icon)(obj));
    }
    internal static Icon ResourceIcon06()
    {
        object obj = GetResourceManager().GetObject(EncodedStrings.DecodeString(-606310896), resourceCulture);
        return ((Icon)(obj));
    }
    internal static string ResourceString22()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606310882), resourceCulture);
    }
    internal static Icon ResourceIcon07()
    {
        object obj = GetResourceManager().GetObject(EncodedStrings.DecodeString(-606309899), resourceCulture);
        return ((Icon)(obj));
    }
    internal static string ResourceString23()
    {
        return GetResourceManager().GetString(EncodedStrings.DecodeString(-606309949), resourceCulture);
    }
}
