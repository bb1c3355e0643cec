using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class UiStrings
{
	private static ResourceManager resourceManager;

	private static CultureInfo resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		if (resourceManager == null)
		{
			resourceManager = new ResourceManager(k.mr(-229615549), typeof(UiStrings).Assembly);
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

	internal static string ResourceString01()
	{
		return GetResourceManager().GetString(k.mr(-229615538), resourceCulture);
	}

	internal static string ResourceString02()
	{
		return GetResourceManager().GetString(k.mr(-229614681), resourceCulture);
	}

	internal static string ResourceString03()
	{
		return GetResourceManager().GetString(k.mr(-229614661), resourceCulture);
	}

	internal static string ResourceString04()
	{
		return GetResourceManager().GetString(k.mr(-229614651), resourceCulture);
	}

	internal static string ResourceString05()
	{
		return GetResourceManager().GetString(k.mr(-229614848), resourceCulture);
	}

	internal static string ResourceString06()
	{
		return GetResourceManager().GetString(k.mr(-229614768), resourceCulture);
	}

	internal static string ResourceString07()
	{
		return GetResourceManager().GetString(k.mr(-229614974), resourceCulture);
	}

	internal static string ResourceString08()
	{
		return GetResourceManager().GetString(k.mr(-229614956), resourceCulture);
	}

	internal static Bitmap GetBitmapResource()
	{
		return (Bitmap)GetResourceManager().GetObject(k.mr(-229614871), resourceCulture);
	}

	internal static string ResourceString10()
	{
		return GetResourceManager().GetString(k.mr(-229614856), resourceCulture);
	}

	internal static string ResourceString11()
	{
		return GetResourceManager().GetString(k.mr(-229615081), resourceCulture);
	}

	internal static string ResourceString12()
	{
		return GetResourceManager().GetString(k.mr(-229615013), resourceCulture);
	}

	internal static string ResourceString13()
	{
		return GetResourceManager().GetString(k.mr(-229614163), resourceCulture);
	}

	internal static string ResourceString14()
	{
		return GetResourceManager().GetString(k.mr(-229614200), resourceCulture);
	}

	internal static string ResourceString15()
	{
		return GetResourceManager().GetString(k.mr(-229614104), resourceCulture);
	}

	internal static string ResourceString16()
	{
		return GetResourceManager().GetString(k.mr(-229614130), resourceCulture);
	}

	internal static string ResourceString17()
	{
		return GetResourceManager().GetString(k.mr(-229614300), resourceCulture);
	}

	internal static string ResourceString18()
	{
		return GetResourceManager().GetString(k.mr(-229614325), resourceCulture);
	}

	internal static string ResourceString19()
	{
		return GetResourceManager().GetString(k.mr(-229614308), resourceCulture);
	}

	internal static string ResourceString20()
	{
		return GetResourceManager().GetString(k.mr(-229614223), resourceCulture);
	}

	internal static string ResourceString21()
	{
		return GetResourceManager().GetString(k.mr(-229614249), resourceCulture);
	}

	internal static string ResourceString22()
	{
		return GetResourceManager().GetString(k.mr(-229614415), resourceCulture);
	}

	internal static string ResourceString23()
	{
		return GetResourceManager().GetString(k.mr(-229614438), resourceCulture);
	}

	internal static string ResourceString24()
	{
		return GetResourceManager().GetString(k.mr(-229614339), resourceCulture);
	}

	internal static string ResourceString25()
	{
		return GetResourceManager().GetString(k.mr(-229614383), resourceCulture);
	}

	internal static string ResourceString26()
	{
		return GetResourceManager().GetString(k.mr(-229614541), resourceCulture);
	}

	internal static string ResourceString27()
	{
		return GetResourceManager().GetString(k.mr(-229614569), resourceCulture);
	}

	internal static string ResourceString28()
	{
		return GetResourceManager().GetString(k.mr(-229614483), resourceCulture);
	}

	internal static string ResourceString29()
	{
		return GetResourceManager().GetString(k.mr(-229614508), resourceCulture);
	}

	internal static string ResourceString30()
	{
		return GetResourceManager().GetString(k.mr(-229613648), resourceCulture);
	}

	internal static string ResourceString31()
	{
		return GetResourceManager().GetString(k.mr(-229613686), resourceCulture);
	}

	internal static string ResourceString32()
	{
		return GetResourceManager().GetString(k.mr(-229613595), resourceCulture);
	}

	internal static string ResourceString33()
	{
		return GetResourceManager().GetString(k.mr(-229613572), resourceCulture);
	}

	internal static string ResourceString34()
	{
		return GetResourceManager().GetString(k.mr(-229613615), resourceCulture);
	}

	internal static string ResourceString35()
	{
		return GetResourceManager().GetString(k.mr(-229613783), resourceCulture);
	}

	internal static string ResourceString36()
	{
		return GetResourceManager().GetString(k.mr(-229613822), resourceCulture);
	}

	internal static string ResourceString37()
	{
		return GetResourceManager().GetString(k.mr(-229613801), resourceCulture);
	}

	internal static string ResourceString38()
	{
		return GetResourceManager().GetString(k.mr(-229613717), resourceCulture);
	}

	internal static string ResourceString39()
	{
		return GetResourceManager().GetString(k.mr(-229613698), resourceCulture);
	}

	internal static string ResourceString40()
	{
		return GetResourceManager().GetString(k.mr(-229613735), resourceCulture);
	}

	internal static string ResourceString41()
	{
		return GetResourceManager().GetString(k.mr(-229613903), resourceCulture);
	}

	internal static string ResourceString42()
	{
		return GetResourceManager().GetString(k.mr(-229613941), resourceCulture);
	}

	internal static string ResourceString43()
	{
		return GetResourceManager().GetString(k.mr(-229613853), resourceCulture);
	}

	internal static string ResourceString44()
	{
		return GetResourceManager().GetString(k.mr(-229613885), resourceCulture);
	}

	internal static string ResourceString45()
	{
		return GetResourceManager().GetString(k.mr(-229613861), resourceCulture);
	}

	internal static string ResourceString46()
	{
		return GetResourceManager().GetString(k.mr(-229614033), resourceCulture);
	}

	internal static string ResourceString47()
	{
		return GetResourceManager().GetString(k.mr(-229614074), resourceCulture);
	}

	internal static string ResourceString48()
	{
		return GetResourceManager().GetString(k.mr(-229613981), resourceCulture);
	}

	internal static string ResourceString49()
	{
		return GetResourceManager().GetString(k.mr(-229613959), resourceCulture);
	}

	internal static string ResourceString50()
	{
		return GetResourceManager().GetString(k.mr(-229613992), resourceCulture);
	}

	internal static string ResourceString51()
	{
		return GetResourceManager().GetString(k.mr(-229621320), resourceCulture);
	}

	internal static string ResourceString52()
	{
		return GetResourceManager().GetString(k.mr(-229621356), resourceCulture);
	}

	internal static string ResourceString53()
	{
		return GetResourceManager().GetString(k.mr(-229621267), resourceCulture);
	}

	internal static string ResourceString54()
	{
		return GetResourceManager().GetString(k.mr(-229621304), resourceCulture);
	}

	internal static string ResourceString55()
	{
		return GetResourceManager().GetString(k.mr(-229621462), resourceCulture);
	}

	internal static string ResourceString56()
	{
		return GetResourceManager().GetString(k.mr(-229621501), resourceCulture);
	}

	internal static string ResourceString57()
	{
		return GetResourceManager().GetString(k.mr(-229621487), resourceCulture);
	}

	internal static string ResourceString58()
	{
		return GetResourceManager().GetString(k.mr(-229621386), resourceCulture);
	}

	internal static string ResourceString59()
	{
		return GetResourceManager().GetString(k.mr(-229621418), resourceCulture);
	}

	internal static string ResourceString60()
	{
		return GetResourceManager().GetString(k.mr(-229621582), resourceCulture);
	}

	internal static string ResourceString61()
	{
		return GetResourceManager().GetString(k.mr(-229621618), resourceCulture);
	}

	internal static string ResourceString62()
	{
		return GetResourceManager().GetString(k.mr(-229621529), resourceCulture);
	}

	internal static string ResourceString63()
	{
		return GetResourceManager().GetString(k.mr(-229621507), resourceCulture);
	}

	internal static string ResourceString64()
	{
		return GetResourceManager().GetString(k.mr(-229621537), resourceCulture);
	}

	internal static string ResourceString65()
	{
		return GetResourceManager().GetString(k.mr(-229621703), resourceCulture);
	}

	internal static string ResourceString66()
	{
		return GetResourceManager().GetString(k.mr(-229621736), resourceCulture);
	}

	internal static string ResourceString67()
	{
		return GetResourceManager().GetString(k.mr(-229621646), resourceCulture);
	}

	internal static string ResourceString68()
	{
		return GetResourceManager().GetString(k.mr(-229621687), resourceCulture);
	}

	internal static string ResourceString69()
	{
		return GetResourceManager().GetString(k.mr(-229620825), resourceCulture);
	}

	internal static string ResourceString70()
	{
		return GetResourceManager().GetString(k.mr(-229620803), resourceCulture);
	}

	internal static string ResourceString71()
	{
		return GetResourceManager().GetString(k.mr(-229620840), resourceCulture);
	}

	internal static string ResourceString72()
	{
		return GetResourceManager().GetString(k.mr(-229620744), resourceCulture);
	}

	internal static string ResourceString73()
	{
		return GetResourceManager().GetString(k.mr(-229620775), resourceCulture);
	}

	internal static string ResourceString74()
	{
		return GetResourceManager().GetString(k.mr(-229620937), resourceCulture);
	}

	internal static string ResourceString75()
	{
		return GetResourceManager().GetString(k.mr(-229620969), resourceCulture);
	}

	internal static string ResourceString76()
	{
		return GetResourceManager().GetString(k.mr(-229620888), resourceCulture);
	}

	internal static string ResourceString77()
	{
		return GetResourceManager().GetString(k.mr(-229620928), resourceCulture);
	}

	internal static string ResourceString78()
	{
		return GetResourceManager().GetString(k.mr(-229620908), resourceCulture);
	}

	internal static string ResourceString79()
	{
		return GetResourceManager().GetString(k.mr(-229621064), resourceCulture);
	}

	internal static string ResourceString80()
	{
		return GetResourceManager().GetString(k.mr(-229621090), resourceCulture);
	}

	internal static string ResourceString81()
	{
		return GetResourceManager().GetString(k.mr(-229621000), resourceCulture);
	}

	internal static string ResourceString82()
	{
		return GetResourceManager().GetString(k.mr(-229621039), resourceCulture);
	}

	internal static string ResourceString83()
	{
		return GetResourceManager().GetString(k.mr(-229621204), resourceCulture);
	}

	internal static string ResourceString84()
	{
		return GetResourceManager().GetString(k.mr(-229621233), resourceCulture);
	}

	internal static string ResourceString85()
	{
		return GetResourceManager().GetString(k.mr(-229621143), resourceCulture);
	}

	internal static string ResourceString86()
	{
		return GetResourceManager().GetString(k.mr(-229621184), resourceCulture);
	}

	internal static string ResourceString87()
	{
		return GetResourceManager().GetString(k.mr(-229620318), resourceCulture);
	}

	internal static string ResourceString88()
	{
		return GetResourceManager().GetString(k.mr(-229620303), resourceCulture);
	}

	internal static string ResourceString89()
	{
		return GetResourceManager().GetString(k.mr(-229620239), resourceCulture);
	}

	internal static string ResourceString90()
	{
		return GetResourceManager().GetString(k.mr(-229620284), resourceCulture);
	}

	internal static string ResourceString91()
	{
		return GetResourceManager().GetString(k.mr(-229620445), resourceCulture);
	}
}
