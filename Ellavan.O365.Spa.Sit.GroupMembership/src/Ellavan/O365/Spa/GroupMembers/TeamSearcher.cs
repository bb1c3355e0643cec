/*
 * Answers team lookups keyed by site collection URL from an in-memory map, through Begin/End
 * asynchronous pairs built on AsyncYieldResult iterators. The search and list operations each take
 * a reader lock on the shared dataLock before reading siteUrl_teamInfo, release it in a finally
 * block, and only then signal completion. The constructor delegates to Update, which builds the
 * two Graph clients from one connection and stores the admin URL and trace. Each Begin call must
 * be paired with its matching End, and Abort accepts only refresh and search operations.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
// Both Common.Logging and Ellavan.Common.SitLib.Utils declare ILog: the trace handed to the Graph clients is the package's.
using ILog = global::Common.Logging.ILog;
using Ellavan.Common.DcLib.Utils;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.Utils;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.Sit.GroupMembership;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model;

namespace Ellavan.O365.Spa.GroupMembers
{
	public class TeamSearcher : ITeamSearcher, IDisposable
	{
		readonly Dictionary<Guid, TeamRecord> group_id_camp = new Dictionary<Guid, TeamRecord>();
		/// <summary>
		/// Search trims trailing slashes before lookup, so keys are expected without them. The
		/// ordinal comparer makes case significant: "sites/A" and "sites/a" are different keys.
		/// </summary>
		readonly Dictionary<string, TeamRecord> siteUrl_teamInfo = new Dictionary<string, TeamRecord>(StringComparer.Ordinal);
		
		GraphObjectsClient connection;
		SiteFieldsRequest application;
		/// <summary>
		/// Reader/writer lock guarding the maps. The operations below acquire it asynchronously
		/// rather than blocking a thread.
		/// </summary>
		AsyncRwLock dataLock = new AsyncRwLock();
		string adminSocreUrl;
		ILog trace;

		public TeamSearcher(ICloudConnection conn, string graphApiUrl, string adminScUrl, ILog trace)
		{
			Update(conn, graphApiUrl, adminScUrl, trace);
		}

		public void Start()
		{
		}

		public void StopAsync(Action cb)
		{
		}

		public void SuspendAsync(Action cb)
		{
		}

		public event TeamChangedEventHandler TeamChangedEvent;

		/// <summary>
		/// Any exception from a subscriber is caught and logged through trace, so a failing handler
		/// never reaches the caller that raised the event.
		/// </summary>
		protected virtual void RaiseTeamChangedEvent(KeyValuePair<string, TeamInfo>? first, KeyValuePair<string, TeamInfo>? second)
		{
			try
			{
				if (TeamChangedEvent != null)
				{
					TeamChangedEvent(this, first, second);
				}
			}
			catch (Exception ex)
			{
				this.trace.Error(string.Format("Exception at RaiseTeamChangedEvent: {0}", ex));
			}
		}
		
		/// <summary>
		/// Also called by the constructor. Both Graph clients are rebuilt from the same connection,
		/// URL and trace, so they always share one configuration.
		/// </summary>
		public void Update(ICloudConnection conn, string graphApiUrl, string adminScUrl, ILog trace)
		{
			connection = new GraphObjectsClient(conn, graphApiUrl, trace);
			application = new SiteFieldsRequest(conn, graphApiUrl, trace);

			adminSocreUrl = adminScUrl;
			this.trace = trace;
		}

		/// <summary>
		/// The operation's constructor calls Init. The matching End method must receive the object
		/// returned here, since it ends it as that concrete type.
		/// </summary>
		public IAsyncResult BeginRefresh(AsyncCallback cb, object state) { return new RefreshAsyncResult(this, cb, state); }
		public void EndRefresh(IAsyncResult iar) { AsyncResultBase<object>.End<RefreshAsyncResult>(iar); }

		public void Dispose()
		{
			
		}

		public IAsyncResult BeginSearch(IEnumerable<ITeamQuery> scList, AsyncCallback cb, object state) { return new SearchAsyncResult(scList, this, cb, state); }
		public void EndSearch(IAsyncResult iar) { AsyncResultBase<object>.End<SearchAsyncResult>(iar); }
		public IAsyncResult BeginGetScList(AsyncCallback cb, object state) { return new ScListAsyncResult(this, cb, state); }
		public ICollection<KeyValuePair<string, TeamInfo>> EndGetScList(IAsyncResult iar) { return AsyncResultBase<ICollection<KeyValuePair<string, TeamInfo>>>.End<ScListAsyncResult>(iar); }

		/// <summary>
		/// Refresh results are tried first, then search results. Any other IAsyncResult, including
		/// a list operation, throws ArgumentOutOfRangeException, and null throws
		/// ArgumentNullException.
		/// </summary>
		public void Abort(IAsyncResult iar)
		{
			RefreshAsyncResult refreshAsyncResult = null;
			SearchAsyncResult searchAsyncResult = null;
			if (iar == null)
				throw new ArgumentNullException("iar", (string)null);
			if ((refreshAsyncResult = iar as RefreshAsyncResult) != null)
			{
				refreshAsyncResult.Abort();
			}
			else
			{
				if ((searchAsyncResult = iar as SearchAsyncResult) == null)
					throw new ArgumentOutOfRangeException("iar", iar.GetType(), null);
				searchAsyncResult.Abort();
			}
		}

		/// <summary>
		/// Name and description can change through their setters. Id, owner, URL and privacy are
		/// fixed at construction.
		/// </summary>
		private sealed class TeamRecord
		{
			private string name;
			private string description;

			private readonly string id;
			private readonly string ownerId;
			private readonly string url;
			private readonly bool isPrivate;
		
			public TeamRecord(string name, string id, string ownerId, string url, string description, bool isPrivate)
			{
				SetName(name);
				SetDescription(description);
				this.id = id;
				this.ownerId = ownerId;
				this.url = url;
				this.isPrivate = isPrivate;
			}

			public string GetName()
			{
				return name;
			}

			public void SetName(string newName)
			{
				name = newName;
			}
			
			public string GetDescription()
			{
				return description;
			}

			public void SetDescription(string newDescription)
			{
				description = newDescription;
			}

			public string GetId()
			{
				return id;
			}

			public string GetOwnerId()
			{
				return ownerId;
			}

			public string GetUrl()
			{
				return url;
			}

			public bool IsPrivate()
			{
				return isPrivate;
			}

		}

		private sealed class SearchAsyncResult : AsyncYieldResult<object>
		{
			private TeamSearcher teamSearcher;
			private IEnumerable<ITeamQuery> teamQuery;

			public SearchAsyncResult(IEnumerable<ITeamQuery> teamQuery, TeamSearcher t, AsyncCallback cb, object state)
				: base(cb, state)
			{
				this.teamQuery = teamQuery;
				teamSearcher = t;
				Init();
			}

			protected override IEnumerable<object> CreateEnum()
			{
				IAsyncResult lockResult = null;
				ILockInfo lockInfo = null;
				try
				{
					lockResult = teamSearcher.dataLock.BeginAcquireReaderLock(OnAsyncEnd, null);

					// When WaitRequired reports the lock as still pending, the iterator yields and
					// resumes later. dataLock.Abort is the callback that cancels that wait.
					if (WaitRequired(teamSearcher.dataLock.Abort, lockResult))
					{
						yield return null;
					}

					// lockInfo is set only once the lock is really held, so the finally block
					// releases only a lock that was obtained.
					lockInfo = teamSearcher.dataLock.End(lockResult);

					foreach (ITeamQuery scQuery in teamQuery)
					{
						TeamRecord teamInfo;
						// Trailing slashes are removed, so "sites/a/" and "sites/a//" both look up
						// "sites/a". A query with no matching entry receives no callback at all.
						string normalizedSiteUrl = scQuery.SiteCollectionUrl.TrimEnd('/');

						teamInfo = null;
						if (teamSearcher.siteUrl_teamInfo.TryGetValue(normalizedSiteUrl, out teamInfo))
						{
							// A new TeamInfo is built from the record's fields for each hit, so
							// callers never receive the stored TeamRecord.
							scQuery.OnSearchResult(new TeamInfo(teamInfo.GetName(), teamInfo.GetId(), teamInfo.GetDescription(), teamInfo.IsPrivate()));
						}
					}
				}
				finally
				{
					// lockInfo stays null if acquisition never finished, for example after an
					// abort, and then nothing is released.
					if (lockInfo != null)
					{
						teamSearcher.dataLock.ReleaseLock(lockInfo);
					}
				}

				// Completion is signalled only after the finally block has released the reader
				// lock.
				OnComplete();
				yield return null;
			}
		}

		private sealed class RefreshAsyncResult : AsyncYieldResult<object>
		{
			private readonly TeamSearcher SccDataStorage1;

			public RefreshAsyncResult(TeamSearcher t, AsyncCallback cb, object state)
				: base(cb, state)
			{
				SccDataStorage1 = t;
				Init();
			}

			protected override IEnumerable<object> CreateEnum()
			{
				yield break;
			}
			
			private static KeyValuePair<string, TeamInfo> NewKeyValuePair(string key, string name, string id, string description, bool isPrivate)
			{
				return NewKeyValuePair(key, new TeamInfo(name, id, description, isPrivate));
			}

			private static KeyValuePair<string, TeamInfo> NewKeyValuePair(string key, TeamInfo info)
			{
				return new KeyValuePair<string, TeamInfo>(key, info);
			}

			/// <summary>
			/// The entry is keyed by the record's own URL rather than by a normalized query URL.
			/// </summary>
			private static KeyValuePair<string, TeamInfo> NewKeyValuePair(TeamRecord info)
			{
				return NewKeyValuePair(info.GetUrl(), info.GetName(), info.GetId(), info.GetDescription(), info.IsPrivate());
			}
		}

		private sealed class ScListAsyncResult : AsyncYieldResult<ICollection<KeyValuePair<string, TeamInfo>>>
		{
			private TeamSearcher teamSearcher;

			public ScListAsyncResult(TeamSearcher t, AsyncCallback cb, object state)
				: base(cb, state)
			{
				teamSearcher = t;
				Init();
			}

			protected override IEnumerable<object> CreateEnum()
			{
				IAsyncResult lockResult = null;
				ILockInfo lockInfo = null;
				try
				{
					lockResult = teamSearcher.dataLock.BeginAcquireReaderLock(OnAsyncEnd, null);

					if (WaitRequired(teamSearcher.dataLock.Abort, lockResult))
					{
						yield return null;
					}

					lockInfo = teamSearcher.dataLock.End(lockResult);

					// The entries are copied while the reader lock is held, so the returned list
					// does not track later map changes. An empty map yields an empty list, not
					// null.
					List<KeyValuePair<string, TeamInfo>> teams = new List<KeyValuePair<string, TeamInfo>>();
					foreach (KeyValuePair<string, TeamRecord> entry in teamSearcher.siteUrl_teamInfo)
					{
						teams.Add(new KeyValuePair<string, TeamInfo>(entry.Key, new TeamInfo(entry.Value.GetName(), entry.Value.GetId(), entry.Value.GetDescription(), entry.Value.IsPrivate())));
					}

					// Result is assigned before the lock is released, and OnComplete runs
					// afterwards, so EndGetScList sees the finished list.
					Result = teams;
				}
				finally
				{
					if (lockInfo != null)
					{
						teamSearcher.dataLock.ReleaseLock(lockInfo);
					}
				}

				OnComplete();
				yield return null;
			}
		}
	}
}
