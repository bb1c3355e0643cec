/*
 * Holds a repository root and derives settings paths from it. The settings directory is created on
 * each read of SettingsDirectory, while the two tool-specific subpaths under it are only joined as
 * strings and not created.
 */
namespace Ellavan.ADA.Common.Repository
{
    public class CommonRepository
    {
        #region Private\Readonly Fields
        private readonly string repositoryPath;
        #endregion// Fields

        #region Constructor
        public CommonRepository(string commonRepositoryPath)
        {
            repositoryPath = commonRepositoryPath;
        }
        #endregion// Constructor

        #region Properties
        public string ShortTermArchivePath
        {
            get { return repositoryPath; }
        }

        public string SettingsDirectory
        {
            // Each read goes through GetDirectoryName, which checks the disk and creates the
            // folder if it is missing, so this getter has file-system side effects.
            get { return CommonDirectoryMethods.GetDirectoryName(ShortTermArchivePath, Resources.UntranslatableRes.CommonSettingsDirectoryName); }
        }

        public string SitServiceUpdaterSettingsDirectory
        {
            get { return System.IO.Path.Combine(SettingsDirectory, Resources.UntranslatableRes.SitServiceUpdater); }
        }

        public string SitUploaderSettingsDirectory
        {
            get { return System.IO.Path.Combine(SettingsDirectory, Resources.UntranslatableRes.SitUploader); }
        }
        #endregion
    }
}
