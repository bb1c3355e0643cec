/*
 * Builds eight ServerPermissionClass templates once, in the static constructor, each from a name,
 * a list of strings and an empty second list. It exposes each template through its own public
 * static field and gathers all eight, in field order, into one shared collection. Every catalog
 * instance passes that same collection to its ItemIndex base, so instances differ in nothing.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal sealed class DefaultTemplateCatalog : ItemIndex
{
	private static readonly ICollection<AccessCheckBase> allTemplates;
	public static AccessCheckBase FirstTemplate;
	public static AccessCheckBase SecondTemplate;
	public static AccessCheckBase ThirdTemplate;
	public static AccessCheckBase FourthTemplate;
	public static AccessCheckBase FifthTemplate;
	public static AccessCheckBase SixthTemplate;
	public static AccessCheckBase SeventhTemplate;
	public static AccessCheckBase EighthTemplate;

	/// <summary>
	/// All instances share the collection built once by the static constructor; no per-instance
	/// copy is made.
	/// </summary>
	public DefaultTemplateCatalog() : base(allTemplates) { }

	static DefaultTemplateCatalog()
	{
		FirstTemplate = new ServerPermissionClass(FormatStrings.alm(1048355192), new string[1] { FormatStrings.alm(1048354914) }, new string[0]);
		SecondTemplate = new ServerPermissionClass(FormatStrings.alm(1048355177), new string[0], new string[0]);
		ThirdTemplate = new ServerPermissionClass(FormatStrings.alm(1048355161), new string[1] { FormatStrings.alm(1048351891) }, new string[0]);
		FourthTemplate = new ServerPermissionClass(FormatStrings.alm(1048355145), new string[1] { FormatStrings.alm(1048352184) }, new string[0]);
		// The first entry here matches the Fourth template's only entry, and the last two match
		// the Sixth template's last two.
		FifthTemplate = new ServerPermissionClass(FormatStrings.alm(1048355129), new string[7]
		{
			FormatStrings.alm(1048352184),
			FormatStrings.alm(1048352080),
			FormatStrings.alm(1048351550),
			FormatStrings.alm(1048352227),
			FormatStrings.alm(1048351320),
			FormatStrings.alm(1048352111),
			FormatStrings.alm(1048350906)
		}, new string[0]);
		SixthTemplate = new ServerPermissionClass(FormatStrings.alm(1048355115), new string[3]
		{
			FormatStrings.alm(1048351804),
			FormatStrings.alm(1048352111),
			FormatStrings.alm(1048350906)
		}, new string[0]);
		SeventhTemplate = new ServerPermissionClass(FormatStrings.alm(1048355076), new string[1] { FormatStrings.alm(1048352217) }, new string[0]);
		EighthTemplate = new ServerPermissionClass(FormatStrings.alm(1048358647), new string[1] { FormatStrings.alm(1048352212) }, new string[0]);
		// The collection is built last, after every field is set, so it holds no nulls.
		// Reassigning a field later leaves the collection's contents unchanged.
		allTemplates = new AccessCheckBase[8] { FirstTemplate, SecondTemplate, ThirdTemplate, FourthTemplate, FifthTemplate, SixthTemplate, SeventhTemplate, EighthTemplate };
	}
}
