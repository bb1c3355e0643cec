/*
 * Exposes a major and minor version, 7.0, as shared read-only integers.
 */
namespace EllaVan.Shared.ChangeReporterProvider
{
	public static class EMCVersionConstants
	{
		/// <summary>
		/// Being readonly rather than const, referencing assemblies read this at run time.
		/// </summary>
		public static readonly int MajorVersion = 7;
		public static readonly int MinorVersion = 0;
	}
}
