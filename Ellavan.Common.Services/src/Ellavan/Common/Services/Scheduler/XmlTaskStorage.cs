using System.Linq;
using System; using System.Xml.Serialization; using System.IO; using System.Reflection; using System.Diagnostics; using System.Collections.Generic;
using Ellavan.Common.Services.IO;

namespace Ellavan.Common.Services.Scheduler
{
	/// <summary>
	/// Implementation of Task storage as in plain xml file.
	/// </summary>
	public class XmlTaskStorage : ITaskStorage<XmlScheduledTask>, ITaskSaver
	{
		private string directory;


		/// <summary>
		/// Serializer for xml tasks.
		/// </summary>
		private readonly XmlSerializer serializer = new XmlSerializer(typeof(XmlScheduledTask));


		/// <summary>
		/// Create new instance of storage for specified directory.
		/// </summary>
		/// <param name="directory"></param>
		public XmlTaskStorage(string directory)
		{
			this.directory=directory;
			InitStorage();
		}

		public XmlScheduledTask Load(Guid taskId)
		{
			XmlScheduledTask task=null;
			// Every file in the directory is scanned, and no loop exits on a match, so if several
			// files parse to the same id the last one read wins.
			foreach (string xmlFileName in Directory.GetFiles(directory))
			{
				string pathExtension = Path.GetExtension(xmlFileName);
				Guid testGuid = Guid.Empty;
				if (!ExtensionService.xmlExtension.Equals(pathExtension, StringComparison.OrdinalIgnoreCase))
					continue;

				// Only names that parse as a GUID count as tasks, so the .tmp and .bak files
				// written by Save are skipped here.
				if (!GuidServices.TryParse(Path.GetFileNameWithoutExtension(xmlFileName), out testGuid))
					continue;

				if (testGuid != taskId)
					continue;



				using (var taskStream = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					task = (XmlScheduledTask)serializer.Deserialize(taskStream);
				}
			}

			// Returns null when no file matches the id.
			return task;
		}

		/// <summary>
		/// Load all tasks from storage's directory.
		/// </summary>
		/// <returns>Tasks collection.</returns>
		public IEnumerable<XmlScheduledTask> LoadAll()
		{
			var list = new List<XmlScheduledTask>();
			foreach (string xmlFileName in Directory.GetFiles(directory))
			{
				string pathExtension = Path.GetExtension(xmlFileName);
				Guid testGuid = Guid.Empty;
				// The same filter as Load is used, so only "<guid>.xml" files are deserialized; a
				// malformed file throws and stops the whole load.
				if (ExtensionService.xmlExtension.Equals(pathExtension, StringComparison.OrdinalIgnoreCase) && 
					GuidServices.TryParse(Path.GetFileNameWithoutExtension(xmlFileName), out testGuid))
				{
					XmlScheduledTask task;



					using (var taskStream = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						task = (XmlScheduledTask)serializer.Deserialize(taskStream);
					}

					list.Add(task);
				}

			}
			return list;
		}

		/// <summary>
		/// Save task in file system.
		/// </summary>
		/// <param name="task">Task object.</param>
		public void Save(IScheduledTask task)
		{
			var xmlTask = new XmlScheduledTask(task);
			Save(xmlTask);
		}


		/// <summary>
		/// Save task in file system.
		/// </summary>
		/// <param name="task">Task object.</param>
		public void Save(XmlScheduledTask task)
		{
			// The task is serialized to a temporary file first, so a failure while serializing
			// leaves the existing task file untouched.
			string tempFileName = Path.Combine(directory, $"{task.Id}.xml.tmp");

			// Create truncates a leftover .tmp file, so none of its old bytes remain
			// after the new content.
			using (var tempFileStream=new FileStream(tempFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
			{
				serializer.Serialize(tempFileStream, task);
			}

			string scheduleTaskFileName = GetTaskFileName(task);

			if (File.Exists(scheduleTaskFileName))
			{
				// The current file is copied to a backup before it is overwritten, and the backup
				// is removed once the copy succeeds.
				string backupTaskFileName = Path.Combine(directory, $"{task.Id}.xml.bak");
				File.Copy(scheduleTaskFileName, backupTaskFileName, true);
				File.Copy(tempFileName, scheduleTaskFileName, true);
				FileHelper.DeleteFileSafe(backupTaskFileName);
			}
			else
			{
				File.Copy(tempFileName, scheduleTaskFileName, true);
			}


			// The temporary file is removed last, after the task file holds the new content.
			FileHelper.DeleteFileSafe(tempFileName);
		}

		/// <summary>
		/// Delete stored task.
		/// </summary>
		/// <param name="taskId">Task id.</param>
		public void Delete(Guid taskId)
		{
			string filename = GetTaskFileName(taskId);
			// A missing file is ignored, so deleting an unknown id is a no-op.
			if (File.Exists(filename)) File.Delete(filename);
		}

		/// <summary>
		/// Delete all stored tasks.
		/// </summary>
		public void ClearAll()
		{
			foreach (string xmlFileName in Directory.GetFiles(directory))
			{
				string pathExtension = Path.GetExtension(xmlFileName);
				Guid testGuid = Guid.Empty;
				if (ExtensionService.xmlExtension.Equals(pathExtension, StringComparison.OrdinalIgnoreCase) &&
					GuidServices.TryParse(Path.GetFileNameWithoutExtension(xmlFileName), out testGuid))
				{
					File.Delete(xmlFileName);
				}
			}
		}

		/// <summary>
		/// Get task file name for specified task object.
		/// </summary>
		/// <param name="task">Task object.</param>
		private string GetTaskFileName(IScheduledTask task)
		{
			return GetTaskFileName(task.Id);
		}

		/// <summary>
		/// Get task file name for specified task id.
		/// </summary>
		/// <param name="id">Task id.</param>
		private string GetTaskFileName(Guid id)
		{
			return Path.Combine(directory, $"{id}.xml");
		}

		/// <summary>
		/// Check directory existence and create when needed.
		/// </summary>
		private void InitStorage()
		{
			string exeFolderProcess = null;
			// A null directory becomes empty, which Directory.Exists reports as missing, so the
			// entry assembly's folder is used instead.
			directory = directory ?? string.Empty;
			try
			{
				if (!Directory.Exists(directory))
				{
					exeFolderProcess = Path.GetDirectoryName((Assembly.GetEntryAssembly()).Location);
					Trace.TraceWarning("Scheduled task storage's folder \"{0}\" does not exist. Use \"{1}\".", directory, exeFolderProcess);
					directory = exeFolderProcess;
				}
			}
			catch (Exception ex)
			{
				// On failure the directory keeps its original value and the error is only traced.
				Trace.TraceError("Error getting exe folder process. Folder \"{0}\"; error: \"{1}\".", directory, ex.ToString());
			}
		}
	}

}
