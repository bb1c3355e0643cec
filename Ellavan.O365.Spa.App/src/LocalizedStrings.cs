using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class LocalizedStrings
{
	private static ResourceManager _resourceManager;
	private static CultureInfo _resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		if (_resourceManager == null)
		{
			_resourceManager = new ResourceManager(StringLookup.cw(-1875309627), typeof(LocalizedStrings).Assembly);
		}
		return _resourceManager;
	}

	internal static CultureInfo GetResourceCulture()
	{
		return _resourceCulture;
	}

	internal static void SetResourceCulture(CultureInfo culture)
	{
		_resourceCulture = culture;
	}

	internal static string GetPrimaryString()
	{
		return GetResourceManager().GetString("ClosingHost", _resourceCulture);
	}

	internal static string GetSecondaryString()
	{
		return GetResourceManager().GetString("InstanceValidationHostNotExist", _resourceCulture);
	}
}
