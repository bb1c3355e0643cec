using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Common.Logging;

using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;

// CancellationToken: Ellavan.Spa.Common's token stands in 055 (the alias in src/GlobalUsings.cs).

namespace Ellavan.O365.Spa.Core.Teams
{
	/// <summary>
	/// Collects captured events in memory and writes them every 10 seconds into per-site event
	/// folders from a background thread.
	/// </summary>
	public class TeamsEventLogProcessor : IDisposable
	{
		private readonly string _masterItemId;
		private readonly IHostConfigurationManager<HostItemKey, InstanceConfiguration> _configurationManager;
		private readonly CancellationToken _cancellation;
		private readonly object _sync = new object();

		// keeps messages that should be saved, the key is path to output directory and the value is the list of file lines
		private Dictionary<string, List<string>> _dataToSave = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);
		private readonly Dictionary<string, string> _siteIds = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		/// <summary>
		/// Starts as true so the first site lookup loads the site id map.
		/// </summary>
		private volatile bool _siteDataChanged = true;

		private volatile bool _eventsPresent;
		private readonly long _configChangedEventId = 2010L;
		private readonly string _spaCollectorId = "a4583b32-8fe2-48dd-9c19-1ce646ae9108"; // hardcoded GUID
		private readonly HashSet<long> _idsToCopy = new HashSet<long>
		{
			3125L, 3126L, 3127L, 3128L, 3129L, 3130L, 3131L, 3132L, 3133L, 3228L, 3229L, 3230L
		};

		private readonly TimeSpan _throttlingInterval = TimeSpan.FromSeconds(10);

		public TeamsEventLogProcessor(string moId, IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager, CancellationToken token)
		{
			_masterItemId = moId;
			_configurationManager = configurationManager;
			_cancellation = token;
		}

		private static readonly ILog logger = LogManager.GetCurrentClassLogger();

		public void Start()
		{
			// The thread is not a background thread, so the process keeps running until the
			// cancellation token is set.
			var thread = new Thread(ThreadFunc);
			thread.Start();
		}

		private void ThreadFunc()
		{
			while (!_cancellation.IsCancellationRequested)
			{
				Thread.Sleep(_throttlingInterval);

				// write event to appropriate folder
				SaveEvent();
			}
		}

		public void WriteEvent(long id, int category, System.Diagnostics.EventLogEntryType type, string[] parameters)
		{
			_eventsPresent = true;

			// A configuration change event marks the site id map as stale, and it is reloaded on
			// the next lookup.
			if (id == _configChangedEventId)
			{
				_siteDataChanged = true;
			}

			// Events whose id is in _idsToCopy go to the SIT folders, and all other events go to
			// the plain event folders.
			if (IsSitEventId(id))
			{
				WriteSitEvent(id, category, type, parameters);
			}
			else
			{
				string rawString = GetRawString(id, category, type, parameters);
				logger.Info("Captured event: " + rawString);

				WriteToSiteFile(false, rawString, parameters);
			}
		}

		public void WriteSitEvent(long id, int category, System.Diagnostics.EventLogEntryType type, string[] parameters)
		{
			_eventsPresent = true;

			string rawString = GetRawString(id, category, type, parameters);
			logger.Info("Captured SIT event: " + rawString);

			WriteToSiteFile(true, rawString, parameters);
		}

		/// <summary>
		/// Keeps saving until no WriteEvent call has set _eventsPresent again during a save.
		/// </summary>
		public void Dispose()
		{
			// before exiting, save the remaining events and sit events
			do
			{
				SaveEvent();

				// defensive
				Thread.Sleep(TimeSpan.FromMilliseconds(100));
			} while (_eventsPresent);
		}

		private string GetRawString(long id, int category, System.Diagnostics.EventLogEntryType type, string[] parameters)
		{
			return string.Format(
				"EventID:{0}, Type:{1}, Params:{2}",
				id,
				type,
				string.Join("*", parameters.Select(p => Uri.EscapeDataString(p)).ToArray()));
		}

		private bool IsSitEventId(long id)
		{
			return _idsToCopy.Contains(id);
		}

		private void WriteToSiteFile(bool isSit, string rawString, string[] parameters)
		{
			var siteURL = GetSiteURL(parameters);
			var dataDirectory = GetOutputDir(isSit, siteURL);

			lock (_sync)
			{
				WriteToDataStore(dataDirectory, rawString);
			}
		}

		private string GetSiteURL(string[] parameters)
		{
			// Parameter 1 holds the site GUID, and events from the collector's own GUID go to the
			// container-level folder.
			if (parameters.Length < 2 || parameters[1] == _spaCollectorId)
				return null;

			RefreshSiteIds();

			string siteId = parameters[1];
			if (_siteIds.ContainsKey(siteId))
				return _siteIds[siteId];

			logger.Info("Failed to derive site URL for site GUID: " + siteId);

			return null;
		}

		private void RefreshSiteIds()
		{
			// Checked again under the lock, so only one thread reloads the map, and it reloads it
			// only once per change.
			if (_siteDataChanged)
			{
				lock (_sync)
				{
					if (_siteDataChanged)
					{
						foreach (var configuration in _configurationManager.GetItems())
						{
							var key = configuration.Key;
							// The map is keyed by ItemValue and gives back ItemId, and entries
							// that are already in it get the newer id.
							if (!_siteIds.ContainsKey(key.ItemValue))
							{
								_siteIds.Add(key.ItemValue, key.ItemId);
							}
							else
							{
								_siteIds[key.ItemValue] = key.ItemId;
							}
						}
						_siteDataChanged = false;
					}
				}
			}
		}

		private string GetOutputDir(bool isSit, string siteUrl)
		{
			return isSit ? TeamsHelper.GetTeamsSitEventFolder(_masterItemId, siteUrl) : TeamsHelper.GetTeamsEventFolder(_masterItemId, siteUrl);
		}

		private void WriteToDataStore(string directory, string line)
		{
			if (!_dataToSave.ContainsKey(directory))
			{
				_dataToSave.Add(directory, new List<string>());
			}
			_dataToSave[directory].Add(line);
		}

		// writes the collected lines, one timestamp-named file per output directory
		private void SaveEvent()
		{
			// copy collected data and reset the events
			Dictionary<string, List<string>> cache;
			lock (_sync)
			{
				// this is a simple Dictionary, not a sorted one - no ordering is needed when writing lines to a file.
				cache = _dataToSave;
				_dataToSave = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);
			}

			// filename gets timestamp
			// get the directory name using hardcoded names and master item id from config
			var fileTime = DateTime.UtcNow;
			var name = TeamsHelper.GetFileName(fileTime);
			var directoryPath = TeamsHelper.GetTeamsEventTempFolder(_masterItemId);
			string path = Path.Combine(directoryPath, name);
			// each group is saved on its own, so one group's failure does not lose the remaining groups
			foreach (KeyValuePair<string, List<string>> pair in cache)
			{
				try
				{
					if (!Directory.Exists(directoryPath))
					{
						Directory.CreateDirectory(directoryPath);
					}
					// first save each group into a file
					File.WriteAllLines(path, pair.Value);

					var folderDest = pair.Key;
					if (!Directory.Exists(folderDest))
					{
						Directory.CreateDirectory(folderDest);
					}

					var destFile = Path.Combine(folderDest, name);
					// Names have second resolution: a save in the same second takes the next free one.
					var destTime = fileTime;
					while (File.Exists(destFile))
					{
						destTime = destTime.AddSeconds(1);
						destFile = Path.Combine(folderDest, TeamsHelper.GetFileName(destTime));
					}

					// then move the file to the output folder
					File.Move(path, destFile);
				}
				catch (Exception ex)
				{
					Ellavan.Spa.Common.ExceptionHelper.LogException(logger, ex, "Error putting teams records. FilePath: " + path);
					CleanFile(path);
				}
			}

			// reset state
			_eventsPresent = false;
		}

		private void CleanFile(string filePath)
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
				Ellavan.Spa.Common.ExceptionHelper.LogException(logger, ex, "Error deleting file. Path: " + filePath);
			}
		}
	}
}
