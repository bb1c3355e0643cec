using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal sealed class Messages
{
	private static ResourceManager resourceManager;
	private static CultureInfo resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		if (resourceManager == null)
		{
			resourceManager = new ResourceManager(ResourceStrings.GetString(-1027376630), typeof(Messages).Assembly);
		}
		return resourceManager;
	}

	internal static CultureInfo GetResourceCulture()
	{
		return resourceCulture;
	}

	internal static void SetResourceCulture(CultureInfo value)
	{
		resourceCulture = value;
	}

	internal static string GetMutexTimeoutMessage()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1027376513), resourceCulture);
	}

	internal static string GetMessageOne()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1027377005), resourceCulture);
	}

	internal static string GetRootElementName()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1027377131), resourceCulture);
	}

	internal static string GetMessageTwo()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1027376995), resourceCulture);
	}

	internal static string GetMessageThree()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1027376544), resourceCulture);
	}

	internal static string GetMessageFour()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1027377058), resourceCulture);
	}

	internal static string GetMessageFive()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1027377077), resourceCulture);
	}

	internal static string GetMessageSix()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1027376970), resourceCulture);
	}

	internal static string GetFileErrorFormat()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1027376568), resourceCulture);
	}
}
