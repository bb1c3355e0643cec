using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class LocalizedLabels2
{
	private static ResourceManager resourceManager;

	private static CultureInfo resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		if (resourceManager == null)
		{
			resourceManager = new ResourceManager(FormatStrings.Get(1048356508), typeof(LocalizedLabels2).Assembly);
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

	internal static string LocalizedLabelOne()
	{
		return GetResourceManager().GetString(FormatStrings.Get(1048361021), resourceCulture);
	}

	internal static string LocalizedLabelTwo()
	{
		return GetResourceManager().GetString(FormatStrings.Get(1048361309), resourceCulture);
	}

	internal static string LocalizedLabelThree()
	{
		return GetResourceManager().GetString(FormatStrings.Get(1048360980), resourceCulture);
	}

	internal static string LocalizedLabelFour()
	{
		return GetResourceManager().GetString(FormatStrings.Get(1048361278), resourceCulture);
	}
}
