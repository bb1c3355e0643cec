using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0"), DebuggerNonUserCode]
internal sealed class Messages
{
	private static ResourceManager resourceManager;

	private static CultureInfo resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		bool notCreated = Messages.resourceManager == null;
		if (notCreated)
		{
			Messages.resourceManager = new ResourceManager(StringTable.aaz(-1082633532), typeof(Messages).Assembly);
		}
		return Messages.resourceManager;
	}

	internal static CultureInfo GetResourceCulture()
	{
		return Messages.resourceCulture;
	}

	internal static void SetResourceCulture(CultureInfo cultureInfo)
	{
		Messages.resourceCulture = cultureInfo;
	}

	internal static string GetMessage001()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082633487), Messages.resourceCulture);
	}

	internal static string GetMessage002()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082633498), Messages.resourceCulture);
	}

	internal static string GetMessage003()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082633570), Messages.resourceCulture);
	}

	internal static string GetMessage004()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082633562), Messages.resourceCulture);
	}

	internal static string GetMessage005()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082633397), Messages.resourceCulture);
	}

	internal static string GetMessage006()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082633346), Messages.resourceCulture);
	}

	internal static string GetMessage007()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082633443), Messages.resourceCulture);
	}

	internal static string GetMessage008()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082633409), Messages.resourceCulture);
	}

	internal static string GetMessage009()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082633254), Messages.resourceCulture);
	}

	internal static string GetMessage010()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082633220), Messages.resourceCulture);
	}

	internal static string GetMessage011()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082633314), Messages.resourceCulture);
	}

	internal static string GetMessage012()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082633285), Messages.resourceCulture);
	}

	internal static string GetMessage013()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635173), Messages.resourceCulture);
	}

	internal static string GetMessage014()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635141), Messages.resourceCulture);
	}

	internal static string GetMessage015()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635237), Messages.resourceCulture);
	}

	internal static string GetMessage016()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635053), Messages.resourceCulture);
	}

	internal static string GetMessage017()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635034), Messages.resourceCulture);
	}

	internal static string GetMessage018()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635130), Messages.resourceCulture);
	}

	internal static string GetMessage019()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634915), Messages.resourceCulture);
	}

	internal static string GetMessage020()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634908), Messages.resourceCulture);
	}

	internal static string GetMessage021()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634993), Messages.resourceCulture);
	}

	internal static string GetMessage022()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634797), Messages.resourceCulture);
	}

	internal static string GetMessage023()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634757), Messages.resourceCulture);
	}

	internal static string GetMessage024()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634873), Messages.resourceCulture);
	}

	internal static string GetMessage025()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634835), Messages.resourceCulture);
	}

	internal static string GetMessage026()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634676), Messages.resourceCulture);
	}

	internal static string GetMessage027()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634732), Messages.resourceCulture);
	}

	internal static string GetMessage028()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634720), Messages.resourceCulture);
	}

	internal static string GetMessage029()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634510), Messages.resourceCulture);
	}

	internal static string GetMessage030()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634513), Messages.resourceCulture);
	}

	internal static string GetMessage031()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634576), Messages.resourceCulture);
	}

	internal static string GetMessage032()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634583), Messages.resourceCulture);
	}

	internal static string GetMessage033()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634373), Messages.resourceCulture);
	}

	internal static string GetMessage034()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634488), Messages.resourceCulture);
	}

	internal static string GetMessage035()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634449), Messages.resourceCulture);
	}

	internal static string GetMessage036()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634302), Messages.resourceCulture);
	}

	internal static string GetMessage037()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634264), Messages.resourceCulture);
	}

	internal static string GetMessage038()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634363), Messages.resourceCulture);
	}

	internal static string GetMessage039()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082634305), Messages.resourceCulture);
	}

	internal static string GetMessage040()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636199), Messages.resourceCulture);
	}

	internal static string GetMessage041()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636171), Messages.resourceCulture);
	}

	internal static string GetMessage042()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636177), Messages.resourceCulture);
	}

	internal static string GetMessage043()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636276), Messages.resourceCulture);
	}

	internal static string GetMessage044()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636076), Messages.resourceCulture);
	}

	internal static string GetMessage045()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636039), Messages.resourceCulture);
	}

	internal static string GetMessage046()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636050), Messages.resourceCulture);
	}

	internal static string GetMessage047()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636155), Messages.resourceCulture);
	}

	internal static string GetMessage048()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636112), Messages.resourceCulture);
	}

	internal static string GetMessage049()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636113), Messages.resourceCulture);
	}

	internal static string GetMessage050()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635958), Messages.resourceCulture);
	}

	internal static string GetMessage051()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636016), Messages.resourceCulture);
	}

	internal static string GetMessage052()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636024), Messages.resourceCulture);
	}

	internal static string GetMessage053()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635988), Messages.resourceCulture);
	}

	internal static string GetMessage054()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635810), Messages.resourceCulture);
	}

	internal static string GetMessage055()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635782), Messages.resourceCulture);
	}

	internal static string GetMessage056()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635794), Messages.resourceCulture);
	}

	internal static string GetMessage057()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635891), Messages.resourceCulture);
	}

	internal static string GetMessage058()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635863), Messages.resourceCulture);
	}

	internal static string GetMessage059()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635712), Messages.resourceCulture);
	}

	internal static string GetMessage060()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635659), Messages.resourceCulture);
	}

	internal static string GetMessage061()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635752), Messages.resourceCulture);
	}

	internal static string GetMessage062()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635713), Messages.resourceCulture);
	}

	internal static string GetMessage063()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635575), Messages.resourceCulture);
	}

	internal static string GetMessage064()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635543), Messages.resourceCulture);
	}

	internal static string GetMessage065()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635646), Messages.resourceCulture);
	}

	internal static string GetMessage066()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635585), Messages.resourceCulture);
	}

	internal static string GetMessage067()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635426), Messages.resourceCulture);
	}

	internal static string GetMessage068()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635418), Messages.resourceCulture);
	}

	internal static string GetMessage069()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635518), Messages.resourceCulture);
	}

	internal static string GetMessage070()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635480), Messages.resourceCulture);
	}

	internal static string GetMessage071()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635301), Messages.resourceCulture);
	}

	internal static string GetMessage072()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635269), Messages.resourceCulture);
	}

	internal static string GetMessage073()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635365), Messages.resourceCulture);
	}

	internal static string GetMessage074()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635341), Messages.resourceCulture);
	}

	internal static string GetMessage075()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082635350), Messages.resourceCulture);
	}

	internal static string GetMessage076()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082637222), Messages.resourceCulture);
	}

	internal static string GetMessage077()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082637236), Messages.resourceCulture);
	}

	internal static string GetMessage078()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082637211), Messages.resourceCulture);
	}

	internal static string GetMessage079()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082637300), Messages.resourceCulture);
	}

	internal static string GetMessage080()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082637265), Messages.resourceCulture);
	}

	internal static string GetMessage081()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082637070), Messages.resourceCulture);
	}

	internal static string GetMessage082()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082637167), Messages.resourceCulture);
	}

	internal static string GetMessage083()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082637178), Messages.resourceCulture);
	}

	internal static string GetMessage084()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082637121), Messages.resourceCulture);
	}

	internal static string GetMessage085()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636966), Messages.resourceCulture);
	}

	internal static string GetMessage086()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636931), Messages.resourceCulture);
	}

	internal static string GetMessage087()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082637033), Messages.resourceCulture);
	}

	internal static string GetMessage088()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082637006), Messages.resourceCulture);
	}

	internal static string GetMessage089()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082637010), Messages.resourceCulture);
	}

	internal static string GetMessage090()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636852), Messages.resourceCulture);
	}

	internal static string GetMessage091()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636828), Messages.resourceCulture);
	}

	internal static string GetMessage092()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636901), Messages.resourceCulture);
	}

	internal static string GetMessage093()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636914), Messages.resourceCulture);
	}

	internal static string GetMessage094()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636887), Messages.resourceCulture);
	}

	internal static string GetMessage095()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636707), Messages.resourceCulture);
	}

	internal static string GetMessage096()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636686), Messages.resourceCulture);
	}

	internal static string GetMessage097()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636693), Messages.resourceCulture);
	}

	internal static string GetMessage098()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636769), Messages.resourceCulture);
	}

	internal static string GetMessage099()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636744), Messages.resourceCulture);
	}

	internal static string GetMessage100()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636581), Messages.resourceCulture);
	}

	internal static string GetMessage101()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636553), Messages.resourceCulture);
	}

	internal static string GetMessage102()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636562), Messages.resourceCulture);
	}

	internal static string GetMessage103()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636641), Messages.resourceCulture);
	}

	internal static string GetMessage104()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636613), Messages.resourceCulture);
	}

	internal static string GetMessage105()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636461), Messages.resourceCulture);
	}

	internal static string GetMessage106()
	{
		return Messages.GetResourceManager().GetString(StringTable.aaz(-1082636465), Messages.resourceCulture);
	}
}
