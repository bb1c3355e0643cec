/*
 * Builds Exchange Online repository paths under a short-term archive root.
 * RepositoryContainerPathManager gives per-container paths and RepositoryExchOnlinePathManager
 * gives collector-wide ones. Container paths fill the container id, formatted as 32 hex digits
 * without hyphens, into format strings beneath the Office365ExchangeOnline folder, and each result
 * is cached after its first use.
 */
using System;
using System.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.ExchangeOnline
{
    public class RepositoryContainerPathManager
    {
        private readonly Guid _containerId;
        private readonly string _rootShortTermArchivePath;

        public RepositoryContainerPathManager(Guid contaiderId, string shortTermArchivePath)
        {
            this._containerId = contaiderId;
            _rootShortTermArchivePath = shortTermArchivePath;
        }

        public string GetExchangePath()
        {
            return Path.Combine(_rootShortTermArchivePath, RepositoryExchOnlinePathManager.BasePathExchange);
        }

        #region Constants

        /// <summary>
        /// The format strings are relative, so Path.Combine places them under the root, for example
        /// &lt;root&gt;\Office365ExchangeOnline\Containers\&lt;id&gt;\Data\SummaryData\EmailWorking
        /// for the email working directory.
        /// </summary>
        private static readonly string BasePathContainressFormat = RepositoryExchOnlinePathManager.BasePathExchange + @"\Containers\{0}";
        private static readonly string BasePathSummaryDataFormat = RepositoryExchOnlinePathManager.BasePathExchange + @"\Containers\{0}\Data\SummaryData";
        /// <summary>
        /// This initializer reads BasePathSummaryDataFormat, so that field must stay declared above
        /// it, because static initializers run in textual order.
        /// </summary>
        private static readonly string BasePathEmailWorkingFormat = BasePathSummaryDataFormat + @"\EmailWorking";

        #endregion

        #region Fields

        private string _containerBasePath;

        private string _summaryDataPath;

        private string _emailWorkingDir;

        #endregion

        public string GetContainerBasePath()
        {
            // The path is computed on the first call and stored; later calls return the cached
            // string, which cannot change because the id and the root are readonly.
            return _containerBasePath ?? (_containerBasePath = GetPathForContainerFormat(BasePathContainressFormat));
        }

        public string GetSummaryDataPath()
        {
            return _summaryDataPath ?? (_summaryDataPath = GetPathForContainerFormat(BasePathSummaryDataFormat));
        }

        public string GetEmailWorkingDirectory()
        {
            return _emailWorkingDir ?? (_emailWorkingDir = GetPathForContainerFormat(BasePathEmailWorkingFormat));
        }

        #region Support methods

        private string GetPathForContainerFormat(string format)
        {
            // "N" gives the GUID as 32 hex digits with no hyphens or braces, and that form becomes
            // the folder name.
            return Path.Combine(_rootShortTermArchivePath, string.Format(format, _containerId.ToString("N")));
        }
        #endregion
    }


    public class RepositoryExchOnlinePathManager
    {
        private readonly string _rootShortTermArchivePath;
        private readonly Ellavan.O365.AzureAd.RepositoryAzureAdPathManager _azureAdRepository;

        public RepositoryExchOnlinePathManager(string shortTermArchivePath)
        {
            _rootShortTermArchivePath = shortTermArchivePath;
            _azureAdRepository = new  Ellavan.O365.AzureAd.RepositoryAzureAdPathManager(shortTermArchivePath);
        }

        public static readonly string BasePathExchange = @"Office365ExchangeOnline";

        /// <summary>
        /// The collector path is the archive root itself. Status and graph cache paths sit directly
        /// under it, while the Exchange path adds the Office365ExchangeOnline folder.
        /// </summary>
        public string GetCollectorPath()
        {
            return _rootShortTermArchivePath;
        }

        public string GetExchangePath()
        {
            return Path.Combine(_rootShortTermArchivePath, BasePathExchange);
        }

        public string GetPermissionsPath()
        {
            return Path.Combine(_rootShortTermArchivePath, @"Permissions");
        }

        public string GetStatusDirectoryPath()
        {
            return Path.Combine(GetCollectorPath(), @"AgentStatuses");
        }

        public string GetGraphConnectionCacheFile()
        {
            return Path.Combine(GetCollectorPath(), @"GraphConnection.xml");
        }
    }
}
