/*
 * Writes a bulk of audit record nodes to a single file. MakeRecordsBulkContainer supplies the
 * empty-named root that callers fill with records. PutRecordsBulk serializes each child to
 * indented JSON in a temporary file, then moves that file into the Teams changes folder under a
 * name not yet taken.
 */
using System;
using System.IO;
using System.Text;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Core.Teams
{
	public class TeamsAuditWriter : IAuditArchiveGenericWriter, IAuditArchiveWriter, IAuditArchiveBulkContainerFactory, IAuditArchiveBulkWriter
	{
		private IConsoleConfiguration _configuration;

		internal TeamsAuditWriter(IConsoleConfiguration configuration)
		{
			_configuration = configuration;
		}

		static readonly ILog _logger = LogManager.GetCurrentClassLogger();

		public String PutOneRecord(IACNode record)
		{
			throw new NotImplementedException();
		}

		public IACNode MakeRecordsBulkContainer()
		{
			return ACNodeFactory.CreateNode(String.Empty); // individual records
		}

		public void PutRecordsBulk(IACNode recordsNode)
		{
			IACNodeSerializer serializer = ACNodeFactory.MakeSerializer(NodeSerializationFormat.Json);

			string tempDataFolder = TeamsHelper.GetTempDataFolder(_configuration);
			if (!Directory.Exists(tempDataFolder))
			{
				Directory.CreateDirectory(tempDataFolder);
			}
			DateTime fileTime = DateTime.UtcNow;
			// The name is the current UTC time to the second plus a suffix from the resource
			// strings; FileMode.CreateNew below makes a second call in the same second fail rather
			// than overwrite the temp file.
			string fileName = TeamsHelper.GetFileName(fileTime) + ResourceStrings.GetString(977378080);
			string tempFilePath = Path.Combine(tempDataFolder, fileName);
			try
			{
				// Both the bulk root and each child node are disposed here, so the caller must not
				// use recordsNode after this call.
				using (IACNode root = recordsNode)
				using (StreamWriter sw = new StreamWriter(File.Open(tempFilePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None)))
				{
					uint childrenCount = recordsNode.GetChildCount();
					for (uint i = 0; i < childrenCount; i++)
					{
						IACNode recordNode = recordsNode.Children[i];
						using (recordNode)
						{
							IACBlob blob = serializer.Serialize(recordNode, NodeSerializationOpts.Indent, true);
							// The serialized bytes are decoded as UTF-8 and each record is
							// followed by a line break.
							sw.WriteLine(Encoding.UTF8.GetString(blob.GetData()));
						}
					}

				}

				string resultFolder = TeamsHelper.GetTeamsChangesFolder(_configuration);
				if (!Directory.Exists(resultFolder))
				{
					Directory.CreateDirectory(resultFolder);
				}
				string resultFile = Path.Combine(resultFolder, fileName);
				// Taken result names are skipped one second at a time: if the name for 12:00:05
				// exists, the name for 12:00:06 is tried next.
				while (File.Exists(resultFile))
				{
					fileTime = fileTime.AddSeconds(1);
					resultFile = Path.Combine(resultFolder, TeamsHelper.GetFileName(fileTime) + ResourceStrings.GetString(977378080));
				}
				File.Move(tempFilePath, resultFile);
			}
			catch (Exception ex)
			{
				// Any failure is logged, the temp file is removed, and the exception is rethrown
				// to the caller.
				Ellavan.Spa.Common.ExceptionHelper.LogException(_logger, ex, "Error putting teams records. FilePath: " + tempFilePath);
				DeleteFile(tempFilePath);
				throw;
			}

		}

		/// <summary>
		/// Deletion errors are only logged, so this cleanup never replaces the exception being
		/// rethrown.
		/// </summary>
		private void DeleteFile(string filePath)
		{
			try
			{
				if (File.Exists(filePath))
				{
					File.Delete(filePath);
				}
			}
			catch (Exception ex)
			{
				Ellavan.Spa.Common.ExceptionHelper.LogException(_logger, ex, "Error deleting file. Path: " + filePath);
			}
		}
	}
}
