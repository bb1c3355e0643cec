using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ResourceStrings
{
	private static ResourceManager resourceManager;

	private static CultureInfo resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		if (resourceManager == null)
		{
			resourceManager = new ResourceManager(EncryptedStringCache.GetString(73454320), typeof(ResourceStrings).Assembly);
		}
		return resourceManager;
	}

	internal static CultureInfo GetResourceCulture()
	{
		return resourceCulture;
	}

	internal static void SetResourceCulture(CultureInfo culture)
	{
		resourceCulture = culture;
	}

	internal static byte[] GetResourceBytes()
	{
		return (byte[])GetResourceManager().GetObject(EncryptedStringCache.GetString(73454315), resourceCulture);
	}

	internal static byte[] GetAlternateResourceBytes()
	{
		return (byte[])GetResourceManager().GetObject(EncryptedStringCache.GetString(73454303), resourceCulture);
	}
}
