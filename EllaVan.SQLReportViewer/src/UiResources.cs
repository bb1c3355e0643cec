using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class UiResources
{
	private static ResourceManager resourceManager;
	private static CultureInfo resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		if (object.ReferenceEquals(resourceManager, null))
		{
			ResourceManager manager = new ResourceManager(typeof(UiResources).FullName, typeof(UiResources).Assembly);
			resourceManager = manager;
		}
		return resourceManager;
	}

	internal static CultureInfo GetCulture()
	{
		return resourceCulture;
	}

	internal static void SetCulture(CultureInfo culture)
	{
		resourceCulture = culture;
	}

	internal static Bitmap GetBitmapPrimary()
	{
		object obj = GetResourceManager().GetObject("BitmapPrimary", resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmapSecondary()
	{
		object obj = GetResourceManager().GetObject("BitmapSecondary", resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmapTertiary()
	{
		object obj = GetResourceManager().GetObject("BitmapTertiary", resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmapQuaternary()
	{
		object obj = GetResourceManager().GetObject("BitmapQuaternary", resourceCulture);
		return (Bitmap)obj;
	}

	internal static string GetStringResource1()
	{
		return GetResourceManager().GetString("StringResource1", resourceCulture);
	}

	internal static string GetStringResource2()
	{
		return GetResourceManager().GetString("StringResource2", resourceCulture);
	}

	internal static string GetStringResource3()
	{
		return GetResourceManager().GetString("StringResource3", resourceCulture);
	}

	internal static string GetStringResource4()
	{
		return GetResourceManager().GetString("StringResource4", resourceCulture);
	}

	internal static string GetStringResource5()
	{
		return GetResourceManager().GetString("StringResource5", resourceCulture);
	}

	internal static string GetStringResource6()
	{
		return GetResourceManager().GetString("StringResource6", resourceCulture);
	}

	internal static string GetStringResource7()
	{
		return GetResourceManager().GetString("StringResource7", resourceCulture);
	}
}
