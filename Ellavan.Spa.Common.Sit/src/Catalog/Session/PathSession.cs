/*
 * Keeps a catalog of snapshot holders inside one directory. A persistent dictionary stored in the
 * file named 0 in that directory maps each SnapshotKey to an integer holder id, and each holder
 * lives at the path named by its id. Every public operation takes an AutoContextLock keyed on the
 * dictionary file path and reloads the dictionary with Load before running the WhileLocked
 * helpers, so changes written by other instances sharing the lock policy are seen. Adds and
 * removes are saved at once. A reserved marker key with value -1 records that the session is
 * complete and is hidden from key listings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Common.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Tasks;
using Ellavan.Spa.Common.Tasks;
using System.IO;

namespace Ellavan.Spa.Common.Sit.Catalog.Session
{
	internal class PathSession : ISession, ICatalog<SnapshotKey, ISnapshotHolder>
	{
		#region Constructor

		public PathSession (string path, IContextLockPolicy<string> contextLockPolicy)
		{
			_path = Throw.IfNullOrEmptyElseReturn(path, "path");
			// Id 0 names the dictionary file itself, which is why holder allocation starts at 1.
			_persistentDictionaryFilePath = GetSnapshotHolderFilePath(0);
			_contextLockPolicy = Throw.IfNullElseReturn(contextLockPolicy, "contextLockPolicy");
			// The dictionary is opened under the same lock that every later operation takes, keyed
			// on its file path.
			using (new AutoContextLock<string>(contextLockPolicy, _persistentDictionaryFilePath))
			{
				_sessions = Ellavan.Spa.Common.Data.PersistentCollections.Factory.GetPersistentDictionary<SnapshotKey, int>(_persistentDictionaryFilePath, FileFormat, false, null, null);
			}
		}

		#endregion

		#region ISession

		public bool IsComplete ()
		{
			bool result = false;
			using (new AutoContextLock<string>(_contextLockPolicy, _persistentDictionaryFilePath))
			{
				_sessions.Load();
				// Both checks are needed: the marker key must exist and hold exactly -1, and a
				// missing key yields false.
				result = this.WhileLockedTryGetValue(CompleteSessionMarkKey, out int value) && value == CompleteSessionMarkValue;
			}
			return result;
		}

		public void MarkAsComplete ()
		{
			using (new AutoContextLock<string>(_contextLockPolicy, _persistentDictionaryFilePath))
			{
				_logger.Trace("Try to mark the session as complete at " + _path);
				_sessions.Load();
				this.WhileLockedAdd(CompleteSessionMarkKey, CompleteSessionMarkValue);
			}
		}

		public IDictionary<SnapshotKey, ISnapshotHolder> Items
		{
			get
			{
				IDictionary<SnapshotKey, ISnapshotHolder> result;
				using (new AutoContextLock<string>(_contextLockPolicy, _persistentDictionaryFilePath))
				{
					_sessions.Load();
					// ToList materializes the keys, with the marker already filtered out, before
					// holders are looked up for each key.
					var keys = this.WhileLockedGetKeys().ToList();
					result = keys.ToReadOnlyDictionary(key => key, this.ConvertToSnapshotHolder);
				}
				return result;
			}
		}

		public ISnapshotHolder Create (SnapshotKey snapshotKey)
		{
			int holderId;
			using (new AutoContextLock<string>(_contextLockPolicy, _persistentDictionaryFilePath))
			{
				// Checked before any disk access, so asking to create the reserved marker key
				// throws ArgumentException and leaves the dictionary untouched.
				this.WhileLockedDenySnapshotIsCompleteMarkCreation(snapshotKey);
				_sessions.Load();
				// The id is chosen after Load so it accounts for entries written by others, and
				// the new entry is saved before the holder object is returned.
				holderId = this.WhileLockedAllocateNewPathSnapshotHolder();
				this.WhileLockedAdd(snapshotKey, holderId);
				return this.WhileLockedGetPathSnapshotHolder(holderId);
			}
		}

		public void Delete (SnapshotKey snapshotKey)
		{
			using (new AutoContextLock<string>(_contextLockPolicy, _persistentDictionaryFilePath))
			{
				_sessions.Load();
				this.WhileLockedDelete(snapshotKey);
			}
		}

		/// <summary>
		/// Must be used under the lock of <see cref="_contextLockPolicy"/>.
		/// </summary>
		private void WhileLockedDelete (SnapshotKey snapshotKey)
		{
			// Order matters: the holder id is read from the dictionary to find the holder, so the
			// entry must still be present. An unknown key throws KeyNotFoundException here, and
			// nothing is removed.
			this.WhileLockedDeletePathSnapshotHolder(snapshotKey);
			this.WhileLockedRemove(snapshotKey);
		}

		#endregion

		#region Session

		/// <summary>
		/// Deletes all data corresponding to this session.
		/// </summary>
		internal void Delete ()
		{
			using (new AutoContextLock<string>(_contextLockPolicy, _persistentDictionaryFilePath))
			{
				_sessions.Load();
				// Keys are copied with ToList because each WhileLockedDelete removes an entry from
				// the dictionary being listed.
				foreach (var key in this.WhileLockedGetKeys().ToList())
				{
					this.WhileLockedDelete(key);
				}
				// The marker entry is not among the listed keys. It goes away with the dictionary
				// file here, before the whole directory is removed recursively.
				this.WhileLockedDelete();

				if (Directory.Exists(_path))
				{
					Directory.Delete(_path, true);
				}
			}
		}

		#endregion

		#region PersistentDictionary

		/// <summary>
		/// Must be used under the lock of <see cref="_contextLockPolicy"/>.
		/// </summary>
		private int WhileLockedAllocateNewPathSnapshotHolder ()
		{
			// Returns the smallest free id starting at 1. For ids 1, 2, 4 the gap after 2 gives 3;
			// for 1, 2, 3 it gives 4; if 1 is unused, as with 2, 3 or no ids, it gives 1. The
			// marker's -1 never appears because key listing excludes it.
			var allocatedIds = this.WhileLockedGetAllocatedIds().Distinct().OrderBy(x => x).ToList();
			if (allocatedIds.Count > 0 && allocatedIds[0] == 1)
			{
				for (int i = 0; i < allocatedIds.Count - 1; i++)
				{
					if (allocatedIds[i + 1] != allocatedIds[i] + 1)
					{
						return allocatedIds[i] + 1;
					}
				}
				return allocatedIds.Last() + 1;
			}
			return 1;
		}

		private int WhileLockedGetValue (SnapshotKey key)
		{
			int result = 0;
			// A missing key throws KeyNotFoundException carrying the key's text, so the initial 0
			// is never returned.
			if (this.WhileLockedTryGetValue(key, out int value))
			{
				result = value;
			}
			else throw new KeyNotFoundException(string.Format("{0}", key));
			return result;
		}

		private IEnumerable<int> WhileLockedGetAllocatedIds ()
		{
			return this.WhileLockedGetKeys().ToList().Select(this.SnapshotHolderKeySelector);
		}

		/// <summary>
		/// Must be used under the lock of <see cref="_contextLockPolicy"/>.
		/// </summary>
		/// <returns>Enumerable of keys except than <see cref="CompleteSessionMarkKey"/></returns>
		private IEnumerable<SnapshotKey> WhileLockedGetKeys ()
		{
			this.LogPersistentDictionaryStateIfTracing("Get all keys from the persistent dictionary.", string.Empty);
			// Filters out the completion marker so callers see only snapshot entries.
			return _sessions.Keys.Where(x => !x.Equals(CompleteSessionMarkKey));
		}

		/// <summary>
		/// Must be used under the lock of <see cref="_contextLockPolicy"/>.
		/// </summary>
		private bool WhileLockedTryGetValue (SnapshotKey key, out int value)
		{
			return _sessions.TryGetValue(key, out value);
		}

		/// <summary>
		/// Must be used under the lock of <see cref="_contextLockPolicy"/>.
		/// </summary>
		private void WhileLockedAdd (SnapshotKey key, int value)
		{
			this.LogPersistentDictionaryStateIfTracing("Add the key-value pair to the persistent dictionary.", $"Key={key}, Value={value}");
			_sessions.Add(key, value);
			// Each change is written to disk immediately, so the next Load under the lock sees it.
			_sessions.Save();
		}

		/// <summary>
		/// Must be used under the lock of <see cref="_contextLockPolicy"/>.
		/// </summary>
		private void WhileLockedRemove (SnapshotKey key)
		{
			this.LogPersistentDictionaryStateIfTracing("Remove the key-value pair from the persistent dictionary.", key.ToString());
			_sessions.Remove(key);
			_sessions.Save();
		}

		#endregion

		#region Persistent Dictionary File

		/// <summary>
		/// Must be used under the lock of <see cref="_contextLockPolicy"/>.
		/// </summary>
		private void WhileLockedDelete ()
		{
			if (File.Exists(_persistentDictionaryFilePath))
			{
				File.Delete(_persistentDictionaryFilePath);
			}
		}

		#endregion

		#region Snapshot Holder

		private void WhileLockedDeletePathSnapshotHolder (SnapshotKey key)
		{
			this.WhileLockedGetPathSnapshotHolder(key).Delete();
		}

		/// <summary>
		/// Must be used under the lock of <see cref="_contextLockPolicy"/>.
		/// </summary>
		private PathSnapshotHolder WhileLockedGetPathSnapshotHolder (SnapshotKey key)
		{
			return this.WhileLockedGetPathSnapshotHolder(this.WhileLockedGetValue(key));
		}

		/// <summary>
		/// Must be used under the lock of <see cref="_contextLockPolicy"/>.
		/// </summary>
		private PathSnapshotHolder WhileLockedGetPathSnapshotHolder (int holderId)
		{
			// The holder path is the session directory combined with the id; for id 3 it is the
			// entry named 3 inside _path. The holder is given the session's lock policy.
			var entryPath = GetSnapshotHolderFilePath(holderId);
			return new PathSnapshotHolder(entryPath, _contextLockPolicy);
		}

		private string GetSnapshotHolderFilePath (int holderId)
		{
			return Path.Combine(this._path, holderId.ToString());
		}

		#endregion

		#region References

		/// <summary>
		/// Must be used under the lock of <see cref="_contextLockPolicy"/>.
		/// </summary>
		private void WhileLockedDenySnapshotIsCompleteMarkCreation (SnapshotKey snapshotKey)
		{
			if (snapshotKey == CompleteSessionMarkKey)
			{
				throw new ArgumentException($"{snapshotKey} is used by the SIT library and cannot be added.", "snapshotKey");
			}
		}

		#endregion

		#region Logging

		private void LogPersistentDictionaryStateIfTracing (string actionDscription, string actionArguments)
		{
			// Both dumps are built on every call, enumerating the whole dictionary and listing the
			// directory's files, before the text is passed to Trace.
			var sessionState = DumpSessionState();
			var sessionDirectoryContent = DumpSessionDirectoryContent();
			_logger.Trace(
				"Persistent dictionary is about to operate. Action: " + actionDscription + "; Action arguments: " + actionArguments +
				"; Session path: " + _path + "; Current session state:" + Environment.NewLine + sessionState + sessionDirectoryContent);
		}

		/// <summary>
		/// Must be used under <see cref="_contextLockPolicy"/> if <see cref="File.Exists(string)"/>
		/// </summary>
		private string DumpSessionState ()
		{
			var result = new StringBuilder();
			result.AppendLine("Content of Session State file in " + _path + ". {");

			foreach (var entry in _sessions)
			{
				result.AppendLine(string.Format("  {0} = {1}", entry.Key.ToString(), entry.Value));
			}
			return result.ToString();
		}

		/// <summary>
		/// Must be used under the lock of <see cref="_contextLockPolicy"/>.
		/// </summary>
		private string DumpSessionDirectoryContent ()
		{
			var result = new StringBuilder();
			result.AppendLine("Content of the directory " + _path + ". {");

			// If the directory is missing, only the header line is returned.
			if (Directory.Exists(_path))
			{
				foreach (var file in Directory.GetFiles(_path))
				{
					result.AppendLine(file);
				}
			}
			return result.ToString();
		}

		#endregion

		private ISnapshotHolder ConvertToSnapshotHolder (SnapshotKey key)
		{
			return this.WhileLockedGetPathSnapshotHolder(key);
		}

		private int SnapshotHolderKeySelector (SnapshotKey key)
		{
			// Resolves each key to its holder id; allocation uses it to collect the ids in use.
			return this.WhileLockedGetValue(key);
		}

		#region Fields

		private readonly string _path;
		private readonly string _persistentDictionaryFilePath;
		private readonly IContextLockPolicy<string> _contextLockPolicy;
		/// <summary>
		/// Maps each snapshot key to its holder id and also holds the completion marker entry.
		/// </summary>
		private readonly PersistentDictionary<SnapshotKey, int> _sessions;
		private ILog _logger = LogManager.GetLogger<BackgroundTaskManager>();
		private static Version FileFormat = new Version(1, 0);
		/// <summary>
		/// Create refuses this exact key, so snapshot entries never overwrite the marker.
		/// </summary>
		private static readonly SnapshotKey CompleteSessionMarkKey = new SnapshotKey(
			null,
			null,
			new DateTime(0, DateTimeKind.Utc));
		/// <summary>
		/// Allocated holder ids are 1 or more, so -1 cannot be confused with a real holder.
		/// </summary>
		private static readonly int CompleteSessionMarkValue = -1;

		#endregion
	}
}
