/*
 * Fixed EMC version numbers: major 4, minor 0.
 */
namespace EllaVan.Shared.ChangeReporterProvider
{
    public static class EMCVersionConstants
    {
        public static readonly int MajorVersion = 4;
        public static readonly int MinorVersion = 0;
    }
}
