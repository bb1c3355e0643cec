/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class ResourceStrings {
	
	private static global::System.Resources.ResourceManager resourceMan;
	
	private static global::System.Globalization.CultureInfo resourceCulture;
	
	internal static global::System.Resources.ResourceManager GetResourceManager() {
		if (object.ReferenceEquals(resourceMan, null)) {
			global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EventManager.ResourceStrings", typeof(ResourceStrings).Assembly);
			resourceMan = temp;
		}
		return resourceMan;
	}
	
	internal static global::System.Globalization.CultureInfo GetCulture() {
		return resourceCulture;
	}
	
	internal static void SetCulture(global::System.Globalization.CultureInfo value) {
		resourceCulture = value;
	}
	
	internal static string GetText01() {
		return GetResourceManager().GetString(StringTable.cr(1799756474), resourceCulture);
	}
	
	internal static string GetText02() {
		return GetResourceManager().GetString(StringTable.cr(1799756527), resourceCulture);
	}
	
	internal static string GetText03() {
		return GetResourceManager().GetString(StringTable.cr(1799757092), resourceCulture);
	}
	
	internal static string GetText04() {
		return GetResourceManager().GetString(StringTable.cr(1799757176), resourceCulture);
	}
	
	internal static string GetText05() {
		return GetResourceManager().GetString(StringTable.cr(1799757214), resourceCulture);
	}
	
	internal static string GetText06() {
		return GetResourceManager().GetString(StringTable.cr(1799757235), resourceCulture);
	}
	
	internal static string GetText07() {
		return GetResourceManager().GetString(StringTable.cr(1799757278), resourceCulture);
	}
	
	internal static string GetText08() {
		return GetResourceManager().GetString(StringTable.cr(1799757296), resourceCulture);
	}
	
	internal static string GetText09() {
		return GetResourceManager().GetString(StringTable.cr(1799756812), resourceCulture);
	}
	
	internal static string GetText10() {
		return GetResourceManager().GetString(StringTable.cr(1799756866), resourceCulture);
	}
	
	internal static string GetText11() {
		return GetResourceManager().GetString(StringTable.cr(1799756952), resourceCulture);
	}
	
	internal static global::System.Drawing.Bitmap GetImage() {
		object obj = GetResourceManager().GetObject(StringTable.cr(1799756961), resourceCulture);
		return ((global::System.Drawing.Bitmap)(obj));
	}
	
	internal static string GetText12() {
		return GetResourceManager().GetString(StringTable.cr(1799757015), resourceCulture);
	}
	
	internal static string GetText13() {
		return GetResourceManager().GetString(StringTable.cr(1799757594), resourceCulture);
	}
	
	internal static string GetText14() {
		return GetResourceManager().GetString(StringTable.cr(1799757661), resourceCulture);
	}
	
	internal static string GetText15() {
		return GetResourceManager().GetString(StringTable.cr(1799757692), resourceCulture);
	}
	
	internal static string GetText16() {
		return GetResourceManager().GetString(StringTable.cr(1799757704), resourceCulture);
	}
	
	internal static string GetText17() {
		return GetResourceManager().GetString(StringTable.cr(1799757739), resourceCulture);
	}
	
	internal static string GetText18() {
		return GetResourceManager().GetString(StringTable.cr(1799757771), resourceCulture);
	}
	
	internal static string GetText19() {
		return GetResourceManager().GetString(StringTable.cr(1799757332), resourceCulture);
	}
	
	internal static string GetText20() {
		return GetResourceManager().GetString(StringTable.cr(1799757351), resourceCulture);
	}
	
	internal static string GetText21() {
		return GetResourceManager().GetString(StringTable.cr(1799757394), resourceCulture);
	}
	
	internal static string GetText22() {
		return GetResourceManager().GetString(StringTable.cr(1799757376), resourceCulture);
	}
	
	internal static string GetText23() {
		return GetResourceManager().GetString(StringTable.cr(1799757433), resourceCulture);
	}
	
	internal static string GetText24() {
		return GetResourceManager().GetString(StringTable.cr(1799757462), resourceCulture);
	}
	
	internal static string GetText25() {
		return GetResourceManager().GetString(StringTable.cr(1799757441), resourceCulture);
	}
	
	internal static string GetText26() {
		return GetResourceManager().GetString(StringTable.cr(1799757503), resourceCulture);
	}
	
	internal static string GetText27() {
		return GetResourceManager().GetString(StringTable.cr(1799757531), resourceCulture);
	}
	
	internal static string GetText28() {
		return GetResourceManager().GetString(StringTable.cr(1799757517), resourceCulture);
	}
	
	internal static string GetText29() {
		return GetResourceManager().GetString(StringTable.cr(1799749917), resourceCulture);
	}
	
	internal static string GetText30() {
		return GetResourceManager().GetString(StringTable.cr(1799749939), resourceCulture);
	}
	
	internal static string GetText31() {
		return GetResourceManager().GetString(StringTable.cr(1799749935), resourceCulture);
	}
	
	internal static string GetText32() {
		return GetResourceManager().GetString(StringTable.cr(1799749956), resourceCulture);
	}
	
	internal static string GetText33() {
		return GetResourceManager().GetString(StringTable.cr(1799749988), resourceCulture);
	}
	
	internal static string GetText34() {
		return GetResourceManager().GetString(StringTable.cr(1799750032), resourceCulture);
	}
	
	internal static string GetText35() {
		return GetResourceManager().GetString(StringTable.cr(1799750066), resourceCulture);
	}
	
	internal static string GetText36() {
		return GetResourceManager().GetString(StringTable.cr(1799750102), resourceCulture);
	}
	
	internal static string GetText37() {
		return GetResourceManager().GetString(StringTable.cr(1799750090), resourceCulture);
	}
	
	internal static string GetText38() {
		return GetResourceManager().GetString(StringTable.cr(1799750127), resourceCulture);
	}
	
	internal static string GetText39() {
		return GetResourceManager().GetString(StringTable.cr(1799749643), resourceCulture);
	}
	
	internal static string GetText40() {
		return GetResourceManager().GetString(StringTable.cr(1799749674), resourceCulture);
	}
	
	internal static string GetText41() {
		return GetResourceManager().GetString(StringTable.cr(1799749705), resourceCulture);
	}
	
	internal static string GetText42() {
		return GetResourceManager().GetString(StringTable.cr(1799749743), resourceCulture);
	}
	
	internal static string GetText43() {
		return GetResourceManager().GetString(StringTable.cr(1799749760), resourceCulture);
	}
	
	internal static string GetText44() {
		return GetResourceManager().GetString(StringTable.cr(1799749797), resourceCulture);
	}
	
	internal static string GetText45() {
		return GetResourceManager().GetString(StringTable.cr(1799749854), resourceCulture);
	}
	
	internal static string GetText46() {
		return GetResourceManager().GetString(StringTable.cr(1799749861), resourceCulture);
	}
	
	internal static string GetText47() {
		return GetResourceManager().GetString(StringTable.cr(1799750416), resourceCulture);
	}
	
	internal static string GetText48() {
		return GetResourceManager().GetString(StringTable.cr(1799750408), resourceCulture);
	}
	
	internal static string GetText49() {
		return GetResourceManager().GetString(StringTable.cr(1799750440), resourceCulture);
	}
	
	internal static string GetText50() {
		return GetResourceManager().GetString(StringTable.cr(1799750514), resourceCulture);
	}
	
	internal static string GetText51() {
		return GetResourceManager().GetString(StringTable.cr(1799750510), resourceCulture);
	}
	
	internal static string GetText52() {
		return GetResourceManager().GetString(StringTable.cr(1799750535), resourceCulture);
	}
	
	internal static string GetText53() {
		return GetResourceManager().GetString(StringTable.cr(1799750579), resourceCulture);
	}
	
	internal static string GetText54() {
		return GetResourceManager().GetString(StringTable.cr(1799750570), resourceCulture);
	}
	
	internal static string GetText55() {
		return GetResourceManager().GetString(StringTable.cr(1799750607), resourceCulture);
	}
	
	internal static string GetText56() {
		return GetResourceManager().GetString(StringTable.cr(1799750638), resourceCulture);
	}
	
	internal static string GetText57() {
		return GetResourceManager().GetString(StringTable.cr(1799750159), resourceCulture);
	}
	
	internal static string GetText58() {
		return GetResourceManager().GetString(StringTable.cr(1799750176), resourceCulture);
	}
	
	internal static string GetText59() {
		return GetResourceManager().GetString(StringTable.cr(1799750220), resourceCulture);
	}
	
	internal static string GetText60() {
		return GetResourceManager().GetString(StringTable.cr(1799750244), resourceCulture);
	}
	
	internal static string GetText61() {
		return GetResourceManager().GetString(StringTable.cr(1799750279), resourceCulture);
	}
	
	internal static string GetText62() {
		return GetResourceManager().GetString(StringTable.cr(1799750306), resourceCulture);
	}
	
	internal static string GetText63() {
		return GetResourceManager().GetString(StringTable.cr(1799750345), resourceCulture);
	}
	
	internal static string GetText64() {
		return GetResourceManager().GetString(StringTable.cr(1799750932), resourceCulture);
	}
	
	internal static string GetText65() {
		return GetResourceManager().GetString(StringTable.cr(1799750971), resourceCulture);
	}
	
	internal static string GetText66() {
		return GetResourceManager().GetString(StringTable.cr(1799751005), resourceCulture);
	}
	
	internal static string GetText67() {
		return GetResourceManager().GetString(StringTable.cr(1799751038), resourceCulture);
	}
	
	internal static string GetText68() {
		return GetResourceManager().GetString(StringTable.cr(1799751058), resourceCulture);
	}
	
	internal static string GetText69() {
		return GetResourceManager().GetString(StringTable.cr(1799751049), resourceCulture);
	}
	
	internal static string GetText70() {
		return GetResourceManager().GetString(StringTable.cr(1799751085), resourceCulture);
	}
	
	internal static string GetText71() {
		return GetResourceManager().GetString(StringTable.cr(1799751116), resourceCulture);
	}
	
	internal static string GetText72() {
		return GetResourceManager().GetString(StringTable.cr(1799751146), resourceCulture);
	}
	
	internal static string GetText73() {
		return GetResourceManager().GetString(StringTable.cr(1799750671), resourceCulture);
	}
	
	internal static string GetText74() {
		return GetResourceManager().GetString(StringTable.cr(1799750703), resourceCulture);
	}
	
	internal static string GetText75() {
		return GetResourceManager().GetString(StringTable.cr(1799750726), resourceCulture);
	}
	
	internal static string GetText76() {
		return GetResourceManager().GetString(StringTable.cr(1799750783), resourceCulture);
	}
	
	internal static string GetText77() {
		return GetResourceManager().GetString(StringTable.cr(1799750807), resourceCulture);
	}
	
	internal static string GetText78() {
		return GetResourceManager().GetString(StringTable.cr(1799750799), resourceCulture);
	}
	
	internal static string GetText79() {
		return GetResourceManager().GetString(StringTable.cr(1799750816), resourceCulture);
	}
	
	internal static string GetText80() {
		return GetResourceManager().GetString(StringTable.cr(1799750849), resourceCulture);
	}
	
	internal static string GetText81() {
		return GetResourceManager().GetString(StringTable.cr(1799750884), resourceCulture);
	}
	
	internal static string GetText82() {
		return GetResourceManager().GetString(StringTable.cr(1799751449), resourceCulture);
	}
	
	internal static string GetText83() {
		return GetResourceManager().GetString(StringTable.cr(1799751483), resourceCulture);
	}
	
	internal static string GetText84() {
		return GetResourceManager().GetString(StringTable.cr(1799751515), resourceCulture);
	}
	
	internal static string GetText85() {
		return GetResourceManager().GetString(StringTable.cr(1799751551), resourceCulture);
	}
	
	internal static string GetText86() {
		return GetResourceManager().GetString(StringTable.cr(1799751572), resourceCulture);
	}
	
	internal static string GetText87() {
		return GetResourceManager().GetString(StringTable.cr(1799751562), resourceCulture);
	}
	
	internal static string GetText88() {
		return GetResourceManager().GetString(StringTable.cr(1799751598), resourceCulture);
	}
	
	internal static string GetText89() {
		return GetResourceManager().GetString(StringTable.cr(1799751618), resourceCulture);
	}
	
	internal static string GetText90() {
		return GetResourceManager().GetString(StringTable.cr(1799751673), resourceCulture);
	}
	
	internal static string GetText91() {
		return GetResourceManager().GetString(StringTable.cr(1799751184), resourceCulture);
	}
	
	internal static string GetText92() {
		return GetResourceManager().GetString(StringTable.cr(1799751217), resourceCulture);
	}
	
	internal static string GetText93() {
		return GetResourceManager().GetString(StringTable.cr(1799751263), resourceCulture);
	}
	
	internal static string GetText94() {
		return GetResourceManager().GetString(StringTable.cr(1799751240), resourceCulture);
	}
	
	internal static string GetText95() {
		return GetResourceManager().GetString(StringTable.cr(1799751269), resourceCulture);
	}
	
	internal static string GetText96() {
		return GetResourceManager().GetString(StringTable.cr(1799751312), resourceCulture);
	}
	
	internal static string GetText97() {
		return GetResourceManager().GetString(StringTable.cr(1799751349), resourceCulture);
	}
	
	internal static string GetText98() {
		return GetResourceManager().GetString(StringTable.cr(1799751338), resourceCulture);
	}
}
