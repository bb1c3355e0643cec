using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), DebuggerNonUserCode]
internal sealed class BitmapResources
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;
    internal static ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceMan, null))
        {
            ResourceManager temp = new ResourceManager(EncodedStrings.DecodeString(-606310183), typeof(BitmapResources).Assembly);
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
    internal static Bitmap ResourceBitmap01()
    {
        object obj = GetResourceManager().GetObject(EncodedStrings.DecodeString(-606311245), resourceCulture);
        return ((Bitmap)(obj));
    }
    internal static Bitmap ResourceBitmap02()
    {
        object obj = GetResourceManager().GetObject(EncodedStrings.DecodeString(-606310896), resourceCulture);
        return ((Bitmap)(obj));
    }
}
