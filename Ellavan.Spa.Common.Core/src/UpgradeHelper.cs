/*
 * Holds the logger shared by UpgradeHelper and the Renvatia upgrade steps, which move a
 * container's configuration and data directories from a folder named by the container id to one
 * named by a new folder id. A caller asks TryCheckUpgradeToNeeded first, then calls
 * TryUpgradeConfiguration and TryUpgradeDataDirectory. Each Try method wraps a private worker,
 * hands any exception to the optional callback, writes a trace warning and reports failure instead
 * of throwing. After the configuration folder is moved, ids from an old range are shifted and
 * appended to its omit-list file. Renvatia is marked obsolete as an error, so referencing it fails
 * to compile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Common.Logging;

namespace Ellavan.Spa.Common.Core
{
	public static partial class UpgradeHelper
	{
		/// <summary>
		/// Shared with the Bellatrix part of this partial class, which logs through
		/// UpgradeHelper.log.
		/// </summary>
		private static readonly ILog log = LogManager.GetCurrentClassLogger();

		[Obsolete("Upgrade to Renvatia is not being supported anymore.", true)]
		public static class Renvatia
		{
			/// <summary>
			/// Describes one omit-list upgrade: ids in the inclusive range OldEventMinId to
			/// OldEventMaxId are shifted by OldToNewEventIdShift in the file named FileName inside
			/// the moved configuration folder.
			/// </summary>
			public class UpgradeOmitEventLogListArguments
			{
				public int OldEventMinId { get; set; }
				public int OldEventMaxId { get; set; }
				public int OldToNewEventIdShift { get; set; }
				public string FileName { get; set; }
			}

			/// <summary>
			/// With these values ids 1001 through 1091 gain 200, so 1001 maps to 1201 and 1091 to
			/// 1291.
			/// </summary>
			private static readonly UpgradeOmitEventLogListArguments upgradeArguments = new UpgradeOmitEventLogListArguments
			{
				OldEventMinId = 1001,
				OldEventMaxId = 1091,
				OldToNewEventIdShift = 200,
				FileName = "elalwt.log"
			};

			/// <summary>
			/// With these values ids 3001 through 3027 map to 3201 through 3227.
			/// </summary>
			private static readonly UpgradeOmitEventLogListArguments upgradeArguments2 = new UpgradeOmitEventLogListArguments
			{
				OldEventMinId = 3001,
				OldEventMaxId = 3027,
				OldToNewEventIdShift = 200,
				FileName = "esptab.log"
			};


			/// <summary>
			/// Returns false both when no upgrade is needed and when the check throws, so false
			/// alone does not tell the two apart.
			/// </summary>
			public static bool TryCheckUpgradeToNeeded(string containerId, string shortTermProductPath, IEnumerable<HostItemKey> existingItems, Action<Exception> OnExceptionOccured)
			{
				try
				{
					return CheckUpgradeToNeeded(containerId, shortTermProductPath, existingItems);
				}
				catch (Exception ex)
				{
					OnExceptionOccured?.Invoke(ex);
					var message = string.Format($"Renvatia upgrade error while data checking, container id={containerId}, exception: {ex}");
					Trace.TraceWarning(message);
					return false;
				}
			}
			/// <summary>
			/// Returns true only when the directory move and the omit-list append both finish
			/// without an exception.
			/// </summary>
			public static bool TryUpgradeConfiguration(string containerId, string newFolderId, string configurationRootPath, UpgradeOmitEventLogListArguments upgradeArgs, Action<Exception> OnExceptionOccured)
			{
				try
				{
					UpgradeConfiguration(containerId, newFolderId, configurationRootPath, upgradeArgs);
					return true;
				}
				catch (Exception ex)
				{
					OnExceptionOccured?.Invoke(ex);
					Trace.TraceWarning(string.Format($"Renvatia upgrade error while updating configuration, container id={containerId}, exception: {ex}"));
					return false;
				}
			}
			/// <summary>
			/// Unlike the other wrappers it returns nothing, so a failure shows only through the
			/// callback and the trace warning.
			/// </summary>
			public static void TryUpgradeDataDirectory(string containerId, string newFolderId, string shortTermProductPath, Action<Exception> OnExceptionOccured)
			{
				try
				{
					UpgradeDataDirectory(containerId, newFolderId, shortTermProductPath);
				}
				catch (Exception ex)
				{
					OnExceptionOccured?.Invoke(ex);
					var message = string.Format($"Cannot copy Renvatia product data, container id={containerId}, exception: {ex}");
					Trace.TraceWarning(message);
				}
			}

			private static bool CheckUpgradeToNeeded(string containerId, string shortTermProductPath, IEnumerable<HostItemKey> existingItems)
			{
				// A container that already has an item key is treated as already upgraded.
				if (existingItems.Any(_ => _.ContainerId == containerId))
				{
					return false;
				}

				// An upgrade is needed only when the container has no existing item and its data
				// folder exists under the short-term product path.
				if (!Directory.Exists(Path.Combine(shortTermProductPath, containerId)))
				{
					return false;
				}

				Trace.TraceInformation("Renvatia upgrade check has been succeded for container id = " + containerId +
									   ", check existing directory");
				return true;
			}
			private static void UpgradeConfiguration(string containerId, string newFolderId, string configurationRootPath, UpgradeOmitEventLogListArguments upgradeArgs)
			{
				var oldFolderPath = Path.Combine(configurationRootPath, containerId);
				var newFolderPath = Path.Combine(configurationRootPath, newFolderId);

				// Directory.Move throws if the target already exists or the source is missing, and
				// that exception reaches the Try wrapper.
				Directory.Move(oldFolderPath, newFolderPath);
				Trace.TraceInformation("Renvatia upgrade configuration has been finished from directory " + containerId
					+ " to " + newFolderPath + ". Old directory path <" + oldFolderPath + ">");

				// The omit file is looked up inside the new folder, so this call must come after
				// the move.
				UpgradeOmitEventList(Path.Combine(newFolderPath, upgradeArgs.FileName), upgradeArgs);
			}
			private static void UpgradeOmitEventList(string omitListFilename, UpgradeOmitEventLogListArguments upgradeArgs)
			{
				var eventIds = new List<int>();
				using (var omitListFile = File.OpenText(omitListFilename))
				{
					// Non-numeric lines are skipped only for this scan and stay in the file,
					// because the file is appended to and never rewritten.
					for (string line; ((line = omitListFile.ReadLine()) != null); )
					{
						if (int.TryParse(line, out var eventId))
						{
							eventIds.Add(eventId);
						}
					}
				}

				// Example with the first argument set: a file listing 1005, 1010 and 1210 gains
				// 1205, while 1010 adds nothing because 1210 is already present; ids outside the
				// range are ignored.
				var eventIdToAdd = eventIds
					.Where(_ => upgradeArgs.OldEventMinId <= _ && _ <= upgradeArgs.OldEventMaxId)
					.Select(_ => _ + upgradeArgs.OldToNewEventIdShift)
					.Where(_ => !eventIds.Contains(_))
					.ToArray();
				// Nothing is written when no id is missing, so running again on an upgraded file
				// leaves it unchanged.
				if (0 < eventIdToAdd.Length)
				{
					var sb = new StringBuilder();
					// Starts the block on a fresh line even when the file does not end with a
					// newline.
					sb.AppendLine();
					sb.AppendLine("# Added by SPA product upgrade from Renvatia");
					foreach (var eventId in eventIdToAdd)
					{
						sb.AppendLine(eventId.ToString());
					}
					sb.AppendLine();
					File.AppendAllText(omitListFilename, sb.ToString());
					Trace.TraceInformation("Renvatia upgrade has added omit event list for file <" + omitListFilename + ">");
				}
			}
			private static void UpgradeDataDirectory(string containerId, string newFolderId, string shortTermProductPath)
			{
				var oldDataDirectory = Path.Combine(shortTermProductPath, containerId);
				var newDataDirectory = Path.Combine(shortTermProductPath, newFolderId);
				Directory.Move(oldDataDirectory, newDataDirectory);
				Trace.TraceInformation("Renvatia upgrade data directory has been finished from directory " + containerId
					+ " to " + newDataDirectory + ". Old directory path <" + oldDataDirectory + ">");
			}
		}
	}
}			// namespace Ellavan.Spa.Common.Core
