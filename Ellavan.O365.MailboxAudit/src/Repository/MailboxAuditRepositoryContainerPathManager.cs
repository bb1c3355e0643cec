/*
 * Builds a container's directory paths under the short-term archive path. The container GUID, in
 * braces form, is inserted into templates rooted at
 * MailboxAuditRepositoryPathManager.BasePathExchange. Each getter computes its path on first call
 * and caches it, so later calls return the same string.
 */
using System;
using System.IO;

namespace Ellavan.O365.MailboxAudit.Repository
{
	public class MailboxAuditRepositoryContainerPathManager
	{
		public MailboxAuditRepositoryContainerPathManager(Guid contaiderId, string shortTermArchivePath)
		{
			this.containerId = contaiderId;
			this.shortTermArchivePath = shortTermArchivePath;
		}
		
		public string GetContainerBasePath()
		{
			if (containerBase == null)
			{
				var path = GetFullPath(ContainerBasePath);
				containerBase = path;
			}
			return containerBase;
		}

		public string GetSummaryDataPath()
		{
			if (summaryPath == null)
			{
				var path = GetFullPath(SummaryDataPath);
				summaryPath = path;
			}
			return summaryPath;
		}

		public string GetEmailWorkingDirectory()
		{
			if (emailWorkingDirectory == null)
			{
				var path = GetFullPath(EmailWorkingDirectory);
				emailWorkingDirectory = path;
			}
			return emailWorkingDirectory;
		}

		private string GetFullPath(string formatString)
		{
			// Format "B" yields the GUID as "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}". This string
			// fills {0}, and the result is combined under shortTermArchivePath.
			return Path.Combine(shortTermArchivePath, string.Format(formatString, containerId.ToString("B")));
		}
		
		private static readonly string ContainerBasePath = MailboxAuditRepositoryPathManager.BasePathExchange + @"\{0}";
		private static readonly string SummaryDataPath = MailboxAuditRepositoryPathManager.BasePathExchange + @"\{0}\Data\Summary";
		/// <summary>
		/// The email working directory is nested inside the summary data directory.
		/// </summary>
		private static readonly string EmailWorkingDirectory = SummaryDataPath + @"\EmailWorkingDirectory";
		private readonly Guid containerId;
		private readonly string shortTermArchivePath;

		private string containerBase;
		private string summaryPath;
		private string emailWorkingDirectory;
	}
}
