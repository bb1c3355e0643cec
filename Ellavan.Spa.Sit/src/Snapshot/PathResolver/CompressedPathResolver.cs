/*
 * Maps snapshot files to entry names inside a compressed snapshot, where a folder is written as a
 * name prefix joined by a dot instead of a path separator. Common files use an empty prefix, and
 * site collection files use the decimal id as the prefix.
 */
namespace Ellavan.Spa.Sit.Snapshot.PathResolver
{
	internal class CompressedPathResolver : IPathResolver
	{
		/// <summary>
		/// Built once from CommonPath.Filename with an empty prefix, so every entry gets a leading
		/// dot; for example, "Farm.csv" becomes ".Farm.csv".
		/// </summary>
		private static readonly CommonPath _filenameCommon = new CommonPath(
			GetFilename("", CommonPath.Filename.Farm),
			GetFilename("", CommonPath.Filename.Level),
			GetFilename("", CommonPath.Filename.Policy),
			GetFilename("", CommonPath.Filename.Version),
			GetFilename("", CommonPath.Filename.Principal),
			GetFilename("", CommonPath.Filename.AlternateUrl),
			GetFilename("", CommonPath.Filename.CommonMetrics),
			GetFilename("", CommonPath.Filename.WebApplication),
			GetFilename("", CommonPath.Filename.SiteCollection),
			GetFilename("", CommonPath.Filename.AnonymousPolicy),
			GetFilename("", CommonPath.Filename.PrincipalPolicy),
			GetFilename("", CommonPath.Filename.TransitPrincipal),
			GetFilename("", CommonPath.Filename.WebApplicationZone),
			GetFilename("", CommonPath.Filename.PrincipalMembership),
			GetFilename("", CommonPath.Filename.PrincipalPolicyPermission)
		);

		public string GetCommonFolder()
		{
			// The empty string matches the prefix used to build the common entry names above.
			return "";
		}

		public CommonPath GetCommonPath()
		{
			return GetFilenameCommon();
		}

		public string GetSiteCollectionFolder(int siteCollectionId)
		{
			// For id 42 the prefix is "42", and a negative id keeps its minus sign.
			return siteCollectionId.ToString();
		}

		public SiteCollectionPath GetSiteCollectionPath(int siteCollectionId)
		{
			var folder = GetSiteCollectionFolder(siteCollectionId);
			return new SiteCollectionPath(
				GetFilename(folder, SiteCollectionPath.Filename.SPUser),
				GetFilename(folder, SiteCollectionPath.Filename.SPGroup),
				GetFilename(folder, SiteCollectionPath.Filename.SPObject),
				GetFilename(folder, SiteCollectionPath.Filename.Administrator),
				GetFilename(folder, SiteCollectionPath.Filename.SPGroupMembership),
				GetFilename(folder, SiteCollectionPath.Filename.SPGroupPermission),
				GetFilename(folder, SiteCollectionPath.Filename.PrincipalPermissions),
				GetFilename(folder, SiteCollectionPath.Filename.Metric),
				GetFilename(folder, SiteCollectionPath.Filename.PostMetric),
				GetFilename(folder, SiteCollectionPath.Filename.EmptyGroups),
				GetFilename(folder, SiteCollectionPath.Filename.AnonymousSharedSites),
				GetFilename(folder, SiteCollectionPath.Filename.EveryoneSharedObjects)
			);
		}

		private static CommonPath GetFilenameCommon()
		{
			return _filenameCommon;
		}

		private static string GetFilename(string folder, string filename)
		{
			// Plain concatenation: folder "42" and file name "x.csv" give "42.x.csv". No separator
			// check is made, so an empty folder still leaves the leading dot.
			return folder + @"." + filename;
		}
	}
}
