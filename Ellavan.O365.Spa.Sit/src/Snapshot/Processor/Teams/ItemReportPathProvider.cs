/*
 * Builds the folder paths for one task's item reports, joining parts with PathHelper.Slash. Every
 * property recomputes its path on each access from the repository configuration, the task id and
 * the product's sub-product name. A temp base then holds Folders.Objects, with Reports and
 * RawReports folders beneath it, and the date methods add a UTC time segment to a folder.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams
{
    using System;

    using Ellavan.O365.Spa.Core;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Core.Configurations.Interfaces;

    internal class ItemReportPathProvider : IItemReportPathProvider
    {
        private string taskId;

        public ItemReportPathProvider(string taskId)
        {
            // Stores the value returned by Throw.IfNullOrEmptyElseReturn for taskId, which every
            // later path uses.
            this.taskId = Throw.IfNullOrEmptyElseReturn(taskId, nameof(taskId));
        }

        public string DataFolder => CommonConfigurationHelper.GetSitDataFolder(this.GetManagedObjectDataFolder());
        /// <summary>
        /// Prefix shared by TempReportFolder and TempRawReportFolder, which add one more segment
        /// under it.
        /// </summary>
        public string TempTeamsFolder => this.GetTempTeamFolderBase() + PathHelper.Slash + Folders.Objects;

        public string TempReportFolder => this.GetTempReportPathBase(Names.Reports);
        public string TempRawReportFolder => this.GetTempReportPathBase(Names.RawReports);

        /// <summary>
        /// Result is DataFolder, a slash, then the UTC string of date.
        /// </summary>
        public string GeReportPath(DateTime date) =>
            this.AppendDateTime(this.DataFolder, date);

        public string GetTempReportPath(DateTime date) =>
            this.AppendDateTime(this.TempReportFolder, date);

        public string GetTempRawReportPath(DateTime date) =>
            this.AppendDateTime(this.TempRawReportFolder, date);

        private string GetManagedObjectDataFolder()
        {
            // Configuration is read again on every call, so no path is cached between accesses.
            var config = this.GetRepoConfiguration();
            var repo = config.Path;

            return CommonConfigurationHelper.GetManagedObjectDataPath(
                repo, this.taskId, ProductInfo.Get().SubProductName);
        }

        private string GetTempTeamFolderBase() =>
            CommonConfigurationHelper.GetTempDataFolder(this.GetManagedObjectDataFolder());

        private RepositoryConfiguration GetRepoConfiguration() =>
            CommonConfigurationHelper.GetRepositoryConfiguration(
                    ProductConfigurationHelper.DataPathResolver);

        /// <summary>
        /// Converts date with DateTimeHelper.ConvertToUniversalTimeZoneString before appending, so
        /// the same instant gives the same segment whatever the local time zone.
        /// </summary>
        private string AppendDateTime(string path, DateTime date) =>
            path
            + PathHelper.Slash +
                DateTimeHelper.ConvertToUniversalTimeZoneString(date);

        /// <summary>
        /// Produces the temp base, Folders.Objects, then the given name, e.g. Names.Reports or
        /// Names.RawReports, each separated by PathHelper.Slash.
        /// </summary>
        private string GetTempReportPathBase(string reports) =>
             this.GetTempTeamFolderBase() + PathHelper.Slash
           + Folders.Objects + PathHelper.Slash
           + reports;
    }
}
