/*
 * Holds one name or path for each of the fifteen CSV files that make up the farm-wide part of a
 * snapshot. Filename gives the bare file names, and Combine builds a new instance with every entry
 * placed under a folder. Resolvers therefore derive full paths from the same fixed set without
 * repeating it. Instances cannot change once built.
 */
using System.IO;

namespace Ellavan.Spa.Sit.Snapshot.PathResolver
{
	internal class CommonPath
	{
		// Constant

		private static readonly CommonPath _filename = new CommonPath(
			"Farm.csv",
			"Farm(Level).csv",
			"Farm(Policy).csv",
			"Farm(Version).csv",
			"Farm(Principal).csv",
			"Farm(AlternateUrl).csv",
			"Farm(CommonMetrics).csv",
			"Farm(WebApplication).csv",
			"Farm(SiteCollection).csv",
			"Farm(AnonymousPolicy).csv",
			"Farm(PrincipalPolicy).csv",
			"Farm(TransitPrincipal).csv",
			"Farm(WebApplicationZone).csv",
			"Farm(PrincipalMembership).csv",
			"Farm(PrincipalPolicyPermission).csv"
		);

		// Constructor

		public CommonPath(
			string farm,
			string level,
			string policy,
			string version,
			string principal,
			string alternateUrl,
			string commonMetrics,
			string webApplication,
			string siteCollection,
			string anonymousPolicy,
			string principalPolicy,
			string transitPrincipal,
			string webApplicationZone,
			string principalMembership,
			string principalPolicyPermission
		)
		{
			// Values are stored as given, with no null or empty check. All parameters are strings,
			// so the argument order must match the parameter list exactly; a swap compiles
			// silently.
			Farm = farm;
			Level = level;
			Policy = policy;
			Version = version;
			Principal = principal;
			AlternateUrl = alternateUrl;
			CommonMetrics = commonMetrics;
			WebApplication = webApplication;
			SiteCollection = siteCollection;
			AnonymousPolicy = anonymousPolicy;
			PrincipalPolicy = principalPolicy;
			TransitPrincipal = transitPrincipal;
			WebApplicationZone = webApplicationZone;
			PrincipalMembership = principalMembership;
			PrincipalPolicyPermission = principalPolicyPermission;
		}

		// Properties

		public string Farm { get; }

		public string Level { get; }

		public string Policy { get; }

		public string Version { get; }

		public string Principal { get; }

		public string AlternateUrl { get; }

		public string CommonMetrics { get; }

		public string WebApplication { get; }

		public string SiteCollection { get; }

		public string AnonymousPolicy { get; }

		public string PrincipalPolicy { get; }

		public string TransitPrincipal { get; }

		public string WebApplicationZone { get; }

		public string PrincipalMembership { get; }

		public string PrincipalPolicyPermission { get; }

		// Method

		public static CommonPath Combine(string folder, CommonPath sourcePath)
		{
			// Each entry goes through Path.Combine. For example, folder "snap" with Farm
			// "Farm.csv" gives snap\Farm.csv on Windows. An empty folder returns the name
			// unchanged, and a rooted name in sourcePath replaces the folder.
			return new CommonPath(
				Path.Combine(folder, sourcePath.Farm),
				Path.Combine(folder, sourcePath.Level),
				Path.Combine(folder, sourcePath.Policy),
				Path.Combine(folder, sourcePath.Version),
				Path.Combine(folder, sourcePath.Principal),
				Path.Combine(folder, sourcePath.AlternateUrl),
				Path.Combine(folder, sourcePath.CommonMetrics),
				Path.Combine(folder, sourcePath.WebApplication),
				Path.Combine(folder, sourcePath.SiteCollection),
				Path.Combine(folder, sourcePath.AnonymousPolicy),
				Path.Combine(folder, sourcePath.PrincipalPolicy),
				Path.Combine(folder, sourcePath.TransitPrincipal),
				Path.Combine(folder, sourcePath.WebApplicationZone),
				Path.Combine(folder, sourcePath.PrincipalMembership),
				Path.Combine(folder, sourcePath.PrincipalPolicyPermission)
			);
		}

		/// <summary>
		/// A single shared instance of bare names; it has no setters, so callers combine or prefix
		/// it rather than change it.
		/// </summary>
		public static CommonPath Filename
		{
			get { return _filename; }
		}
	}
}
