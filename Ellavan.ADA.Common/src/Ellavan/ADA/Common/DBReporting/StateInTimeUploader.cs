/*
 * Decides, for each configured scope, whether the state-in-time database needs a session uploaded,
 * then passes the chosen sessions to SitDatabaseManager in one call. Both public methods walk the
 * scopes the same way. For each scope they build its repository, load its collector settings and
 * keep the scope only if its snapshot list has an entry with the settings' snapshot time. Upload
 * compares each kept scope with the database's zero session time, may delete the zero session, and
 * then uploads. IsSessionUpdateRequired runs similar tests without changing anything and stops at
 * the first scope that needs work. Whether a session must be uploaded again is decided by
 * SitUploadHelper with the configured import days.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Ellavan.Auditing;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.AuditCore.Node.Services;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.AuditArchive;
using Ellavan.Common;

namespace Ellavan.ADA.Common.DBReporting
{
    /// <summary>
    /// Keeps no state between calls apart from the constructor arguments; every call reloads
    /// collector settings and snapshot lists for all scopes.
    /// </summary>
    public class StateInTimeUploader
    {
        private readonly CommonContainerConfiguration _commonContainerConfigurationCopy;
        private readonly SitDatabaseManager _databaseManager;
		private readonly ThreadPriority _setThreadPriority;
        /// <summary>
        /// May be null, as the constructor default allows, and is passed on unchanged to
        /// UploadSession.
        /// </summary>
        private readonly ICancellationToken _ct;

        public StateInTimeUploader(CommonContainerConfiguration configuration, SitDatabaseManager databaseManager, 
			ThreadPriority threadPriority, ICancellationToken cancellationToken = null)
        {
            _commonContainerConfigurationCopy = configuration;
            _databaseManager = databaseManager;
            _setThreadPriority = threadPriority;
            _ct = cancellationToken;
        }

        public bool Upload()
        {
            Trace.TraceInformation("Upload started");

			Trace.TraceInformation(@"Thread priority was " + Thread.CurrentThread.Priority);
			// The priority set here stays on the calling thread after Upload returns.
			Thread.CurrentThread.Priority = _setThreadPriority;
			Trace.TraceInformation(@"Thread priority has been set to " + Thread.CurrentThread.Priority);

			// DateTime.MinValue means the database has no zero session; every branch below tests
			// against it.
			DateTime zeroSessionDateTime = _databaseManager.GetZeroSessionDateTime();

			List<SessionInfo> sessionInfos = new List<SessionInfo>();
			// Holds scopes that need no upload, so they can still be moved into sessionInfos if a
			// later scope forces a full re-import.
			List<SessionInfo> upToDateSessionInfos = new List<SessionInfo>();

			DateTime minSessionDateTime = DateTime.MinValue;
			// Once any scope needs a re-upload this flag stays true, so every following scope also
			// takes the first branch below.
			bool needToRemoveZeroSession = false;
			foreach (ScopeCommonSettings scope in _commonContainerConfigurationCopy.ScopeCommonSettings)
			{
				Repository.Repository repository = RepositoryFactory.CreateStaRepository(_commonContainerConfigurationCopy.CommonSettings.AuditArchive, scope);
				CollectorSettingsManager manager = new CollectorSettingsManager(repository.RealTimeDirectory);
				SnapshotInformationManager snapshotInformationManager = new SnapshotInformationManager(repository.BaseDirectory, ADSnapshot.GetSnapshotFileExt(), SnapshotType.File, true);
				CollectorSettings settings = manager.LoadCollectorSettings();
				// A scope whose settings name a snapshot time with no matching snapshot is skipped
				// and lands in neither list.
				SnapshotInformation snapshot = snapshotInformationManager.Snapshots.FirstOrDefault(s => s.TimeOfSnapshot == settings.TimeOfSnapshot);
				if (snapshot != null)
				{
					needToRemoveZeroSession |= NeedToReuploadSession(settings.Session, zeroSessionDateTime);

					// Here everything is re-imported. Scopes already judged up to date move into
					// the upload list, and so does each later scope, since the flag stays set.
					// Example: scopes A, B and C where only B needs a re-upload give sessionInfos
					// A, B, C.
					if (zeroSessionDateTime == DateTime.MinValue || needToRemoveZeroSession)
					{
						Trace.TraceInformation("Site '{0}': Last session '{1}' with time '{2}' wasn't uploaded. Re-import this session", scope.Name, snapshot.Name, settings.Session);

						sessionInfos.AddRange(upToDateSessionInfos);
						upToDateSessionInfos.Clear();
						sessionInfos.Add(new SessionInfo(scope, snapshot.Name));
						// A default session time falls back to the current UTC time. Each scope
						// that reaches a branch setting this value overwrites it, so the last such
						// scope decides what the upload receives.
						minSessionDateTime = settings.Session == default(DateTime) ? DateTime.UtcNow : settings.Session;
					}
					else if (!_databaseManager.ItemZeroSessionExists(SitDatabaseHelper.GetFullItemName(scope.Name)) && zeroSessionDateTime != DateTime.MinValue)
					{
						// A zero session exists but this scope has no item for it, so only this
						// scope is queued, starting from the zero session time.
						Trace.TraceInformation("Site '{0}': There is no items for snapshot '{1}' with time '{2}' in database. Need to create zero session", scope.Name, snapshot.Name, zeroSessionDateTime);
						minSessionDateTime = zeroSessionDateTime;
						sessionInfos.Add(new SessionInfo(scope, snapshot.Name));
					}
					else
					{
						upToDateSessionInfos.Add(new SessionInfo(scope, snapshot.Name));
					}
				}
			}

			// Runs once, after all scopes are examined and before the upload; with no zero session
			// there is nothing to delete.
			if (zeroSessionDateTime != DateTime.MinValue && needToRemoveZeroSession)
			{
				Trace.TraceInformation("Removal of zero session");
				_databaseManager.DeleteZeroSession();
			}

			// An empty list short-circuits to false without calling the database, so false means
			// either nothing to upload or a failed upload.
			bool result = sessionInfos.Any() && TryUploadSessions(sessionInfos, minSessionDateTime, _ct);
			Trace.TraceInformation("Upload finished with {0} result", result);
			return result;
        }

		/// <summary>
		/// Read-only counterpart of Upload. It returns true at the first scope with a matching
		/// snapshot that has no zero session, needs a re-upload, or lacks its zero-session item,
		/// checked in that order. It returns false when no scope does.
		/// </summary>
		public bool IsSessionUpdateRequired()
		{
			Trace.TraceInformation("Is session update required");

			foreach (var scope in _commonContainerConfigurationCopy.ScopeCommonSettings)
			{
				Repository.Repository repository = RepositoryFactory.CreateStaRepository(_commonContainerConfigurationCopy.CommonSettings.AuditArchive, scope);
				CollectorSettingsManager manager = new CollectorSettingsManager(repository.RealTimeDirectory);
				SnapshotInformationManager snapshotInformationManager = new SnapshotInformationManager(repository.BaseDirectory, ADSnapshot.GetSnapshotFileExt(), SnapshotType.File, true);

				var settings = manager.LoadCollectorSettings();
				var snapshot = snapshotInformationManager.Snapshots.FirstOrDefault(s => s.TimeOfSnapshot == settings.TimeOfSnapshot);
				// Queried again for every scope, including scopes that are then skipped for lack
				// of a snapshot.
				var zeroSessionDateTime = _databaseManager.GetZeroSessionDateTime();
				
				if (snapshot == null)
					continue;

				if (zeroSessionDateTime == DateTime.MinValue)
				{
					DateTime sessionTime = settings.Session == default(DateTime) ? DateTime.UtcNow : settings.Session;
					Trace.TraceInformation("Site '{0}': Last session '{1}' with time '{2}' wasn't uploaded. Re-import this session", scope.Name, snapshot.Name, sessionTime);
					return true;
				}
				else if (NeedToReuploadSession(settings.Session, zeroSessionDateTime))
				{
					Trace.TraceInformation("Site '{0}': Last session '{1}' with time '{2}' wasn't uploaded. Re-import this session", scope.Name, snapshot.Name, settings.Session);
					return true;
				}
				else if (!_databaseManager.ItemZeroSessionExists(SitDatabaseHelper.GetFullItemName(scope.Name)))
				{
					Trace.TraceInformation("Site '{0}': There is no items for snapshot '{1}' with time '{2}' in database. Need to create zero session", scope.Name,  snapshot.Name, zeroSessionDateTime);
					return true;
				}
			}

			return false;
		}

	    /// <summary>
	    /// The configured import days, together with the two times, decide whether the session has
	    /// to be uploaded again.
	    /// </summary>
	    private bool NeedToReuploadSession(DateTime sessonDateTime, DateTime prevSessionTime)
	    {
		    return SitUploadHelper.NeedToUploadSession(sessonDateTime, prevSessionTime, _commonContainerConfigurationCopy.AuditSystemSettings.StateInTimeSettings.ImportDays);
	    }

		/// <summary>
		/// Turns any exception from UploadSession into a traced error and false, so Upload does not
		/// throw for a failed upload.
		/// </summary>
		private bool TryUploadSessions(List<SessionInfo> sessionInfos, DateTime minSessionDateTime, ICancellationToken ct)
	    {
		    try
		    {
			    _databaseManager.UploadSession(sessionInfos, minSessionDateTime, true, ct);
				return true;
			}
			catch (Exception ex)
		    {
			    Trace.TraceError("Sessions upload was finished with an error! Exception: {0}", ex);
				return false;
		    }
	    }
	}
}
