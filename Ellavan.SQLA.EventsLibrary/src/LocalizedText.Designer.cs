using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class LocalizedText
{
	private static ResourceManager resourceMan;

	private static CultureInfo resourceCulture;

	/// <summary>
	///   Returns the cached ResourceManager instance used by this class.
	/// </summary>
	internal static ResourceManager GetResourceManager()
	{
		if (resourceMan == null)
		{
			resourceMan = new ResourceManager(StringResolver.GetCachedString(1469255877), typeof(LocalizedText).Assembly);
		}
		return resourceMan;
	}

	internal static CultureInfo GetResourceCulture()
	{
		return resourceCulture;
	}

	/// <summary>
	///   Overrides the current thread's CurrentUICulture property for all
	///   resource lookups using this strongly typed resource class.
	/// </summary>
	internal static void SetResourceCulture(CultureInfo x)
	{
		resourceCulture = x;
	}

	internal static string GetText()
	{
		return GetResourceManager().GetString(StringResolver.GetCachedString(1469255856), resourceCulture);
	}
}
