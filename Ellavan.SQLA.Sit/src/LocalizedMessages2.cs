using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class LocalizedMessages2
{
	private static ResourceManager resourceManager;

	private static CultureInfo resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		if (resourceManager == null)
		{
			resourceManager = new ResourceManager(FormatStrings.Get(1048356481), typeof(LocalizedMessages2).Assembly);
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

	internal static string LocalizedTextOne()
	{
		return GetResourceManager().GetString(FormatStrings.Get(1048361460), resourceCulture);
	}

	internal static string LocalizedTextTwo()
	{
		return GetResourceManager().GetString(FormatStrings.Get(1048361424), resourceCulture);
	}

	internal static string LocalizedTextThree()
	{
		return GetResourceManager().GetString(FormatStrings.Get(1048361382), resourceCulture);
	}

	internal static string LocalizedTextFour()
	{
		return GetResourceManager().GetString(FormatStrings.Get(1048361350), resourceCulture);
	}

	internal static string LocalizedTextFive()
	{
		return GetResourceManager().GetString(FormatStrings.Get(1048361021), resourceCulture);
	}

	internal static string LocalizedTextSix()
	{
		return GetResourceManager().GetString(FormatStrings.Get(1048360980), resourceCulture);
	}
}
