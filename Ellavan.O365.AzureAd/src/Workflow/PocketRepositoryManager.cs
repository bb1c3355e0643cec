/*
 * Manages pocket files of Azure AD changes in one directory. New files are named with a fresh GUID
 * plus the configured extension, and files are listed by that extension. The factory hands out a
 * writer for a new file or a reader for the first existing one.
 */
using Ellavan.Auditing.Services;
using Ellavan.O365.AzureAdAuditDataModel;

using System;
using System.Collections.ObjectModel;
using System.IO;

using System.Linq;
using Ellavan.Auditing.Repository.Realtime;

namespace Ellavan.O365.AzureAd.Workflow
{
	public class PocketRepositoryManager
	{
		private string directory;

		public PocketRepositoryManager(string directory)
		{
			this.directory = directory;
		}

		public Collection<string> GetFiles()
		{
			var result = new Collection<string>();
			// Copies the full paths of files that match the extension. Their order is whatever the
			// file system returns, and a missing directory makes Directory.GetFiles throw.
			foreach (var path in Directory.GetFiles(this.directory, "*" + PocketRepositorySettings.Default.FileExtension))
			{
				result.Add(path);
			}

			return result;
		}

		public static string CreateFileName()
		{
			return System.Guid.NewGuid().ToString() + PocketRepositorySettings.Default.FileExtension;
		}
	}

	internal class RealTimePocketFactory
	{
		private readonly string recordDirectory;

		public RealTimePocketFactory(string recordDirectory)
		{
			this.recordDirectory = recordDirectory;
		}

		public IPocketWriter<AzureAdChange> CreateWriter()
		{
			// Each writer gets its own newly named file, so two writers never target the same
			// path.
			return new FilePocketWriter<AzureAdChange>(
				Path.Combine(this.recordDirectory, PocketRepositoryManager.CreateFileName()));
		}

		public IPocketReader<AzureAdChange> CreateReader()
		{
			var manager = new PocketRepositoryManager(this.recordDirectory);

			// Only the first listed file is read. When the directory holds no pocket files, the
			// method returns null rather than a reader.
			var file = manager.GetFiles().FirstOrDefault();

			return (file == null) ? null : new FilePocketReader<AzureAdChange>(file, null);
		}
	}
}
