/*
 * Collects one site collection's structure and permissions into object-model instances: the site
 * and its administrators, the webs beneath it with their groups, users and role assignments, and
 * each web's lists, root folders and list contents. GetSite has to run first, because it sets the
 * root web identity, the site id, the root web's user list and the request modes that GetWebs and
 * GetWebContent rely on. Every query goes through the base class's ExecuteRequest and
 * ExecuteAndParseRequest helpers, and JsonObjectConverter turns the parsed JSON into model
 * objects. When the server rejects a broad query with RequestUsesTooManyResourcesException, the
 * code falls back to lighter queries that fetch only ids and then load each object by id. User
 * details fetched by id are cached for the collector's lifetime, and any URL that matches a
 * configured omit mask is skipped.
 */
using Common.Logging;

using Ellavan.O365.Spa.Sit.Collect.Common;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.O365.Spa.Sit.Collect.JsonModel;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using Ellavan.O365.Spa.Sit.Collect.RequestExecution;
using Ellavan.O365.Spa.Sit.Collect.RequestFactory;
using Ellavan.O365.Spa.Sit.Collect.RequestLibrary;
using Ellavan.O365.Spa.Sit.Collect.Snapshot;
using Ellavan.O365.Spa.Sit.Properties;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Collect.ObjectModel;
using Ellavan.Spa.Common.Sit.StatusStorage;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.Collect.Collect
{
	/// <summary>
	/// Bound to a single site URL, which is passed to the base constructor; the mutable fields
	/// below are filled in as GetSite, GetWebs and GetWebContent run.
	/// </summary>
	internal class SiteCollector : Collector
	{
		private readonly string tenantIdentity;
		private readonly SiteInfo siteInfo;
		private readonly ICollectStatus collectStatus;
		/// <summary>
		/// Holds the root web's users, filled by ParseSite. CollectWebSecurity reuses it for the
		/// root web so that users are not requested a second time.
		/// </summary>
		private readonly List<Principal> sitePrincipals = new List<Principal>();
		/// <summary>
		/// Maps a principal id to the details fetched by GetUserByIdQuery. The cache is shared by
		/// all webs of this collector, so an id is fetched once whichever web asks for it first.
		/// </summary>
		private readonly Dictionary<long, Principal> principalCache = new Dictionary<long, Principal>();
		/// <summary>
		/// Stays null until ParseSite runs; GetWebs starts its walk from this identity and
		/// CollectWebSecurity compares against it.
		/// </summary>
		private string rootWebIdentity;
		private string siteId;
		private readonly string siteUrl;
		private readonly string authority;
		/// <summary>
		/// Starts as the defaults and is replaced in GetSite once the site id is known.
		/// </summary>
		private SiteRequestModes requestModes;
		private readonly ILog logger;

		/// <summary>
		/// Defaults: users and groups are requested in full under the server's limit, lists in
		/// full, and list items in full batches.
		/// </summary>
		private readonly SiteRequestModes defaultRequestModes = new SiteRequestModes(
			UsersRequestMode.ServerSideLimit,
			ListsRequestMode.ServerSideSortByIdSortiedLocaly,
			ListitemRequestMode.Batches);

		public SiteCollector(SiteInfo site, Tenant tenant, ICollectStatus status, IRequestFactory requestFactory,
			IRequestExecutor requestExecutor, CollectConfiguration configuration, ILog log, CancellationToken token) :
			base(site.Url, requestFactory, requestExecutor, configuration, log, token)
		{
			tenantIdentity = tenant.Identity;
			siteInfo = site;
			collectStatus = status;
			logger = log;
			siteUrl = site.Url;
			Uri uri = new Uri(siteUrl);
			authority = uri.GetLeftPart(UriPartial.Authority);
			requestModes = defaultRequestModes;
		}

		public Site GetSite()
		{
			string methodUrl = $"Sites('{Url}') - Site Request";

			// A NoAccess site is not queried at all. The placeholder has an empty id and root web,
			// so rootWebIdentity, siteId and requestModes are not updated by this call.
			if (siteInfo.LockState == LockStatus.NoAccess.ToString())
			{
				logger.Info($"Site: {Url} - Site collection is locked, skipping");
				return new Site(string.Empty)
				{
					Name = siteInfo.Title,
					Url = siteInfo.Url,
					SiteType = siteInfo.SiteType,
					LockStatus = LockStatus.NoAccess,
					RootWeb = string.Empty
				};
			}

			logger.Info("Site: " + Url);

			// ParseSite runs inside the request lambda, so its side effects (root web identity,
			// site id and the root web users request) happen as part of this call.
			Site site = ExecuteAndParseRequest(
				() =>
				{
					string response = ExecuteRequest(RequestLibrary.RequestLibrary.GetSiteQuery(Url, tenantIdentity), methodUrl);
					return ParseSite(response, methodUrl);
				},
				methodUrl);

			logger.Info($"Site: {Url} - Default site request mode: {site.Id}");
			// Modes are resolved only after ParseSite has already requested the root web users, so
			// that request used the previous modes, which are the defaults on a first call.
			requestModes = ResolveRequestModes(site.Url, site.Id, configuration.SitConfiguration);

			return site;
		}

		public bool GetSiteExist()
		{
			// The same value is given to the query builder and to the response parser, so both
			// work with the same number.
			int fakeGuessLength = 500;
			string methodUrl = $"Web('{Url}') - Web Site Exists request";

			logger.Info($"Web: {Url}");

			bool result = ExecuteAndParseRequest(
				() =>
				{
					string response = ExecuteRequest(
						RequestLibrary.RequestLibrary.GetSiteExistQuery(fakeGuessLength.ToString(), Url), methodUrl);
					return ParseSimpleStaticMethodResponse<bool>(response, fakeGuessLength, methodUrl);
				},
				methodUrl);

			logger.Info($"Web: {Url} - Site exists: {result}");

			return result;
		}

		/// <summary>
		/// The root web identity must be stored before GetWebUsers is called. Site administrators
		/// are the subset of the root web users flagged IsSiteAdmin.
		/// </summary>
		private Site ParseSite(string json, string methodUrl)
		{
			logger.Debug("Response URL: " + methodUrl);
			logger.Debug(json);

			Dictionary<string, JsonTypedObject> objects = ParseResponse(json, methodUrl, ObjectName.Website);
			JsonSite jsonSite = GetValue<JsonSite>(ObjectName.Website, objects);
			rootWebIdentity = jsonSite.RootWeb._ObjectIdentity_;

			Site site = JsonObjectConverter.Convert(jsonSite, siteInfo);

			siteId = site.Id;

			sitePrincipals.Assign(GetWebUsers(rootWebIdentity, site.Url));
			site.Administrators.Assign(sitePrincipals.Where(p => p.IsSiteAdmin));

			return site;
		}

		/// <summary>
		/// Depends on GetSite having set rootWebIdentity and siteId. The root web gets the site id
		/// as its parent id.
		/// </summary>
		public IReadOnlyCollection<Web> GetWebs(SnapshotType snapshotType)
		{
			List<Web> websList = new List<Web>();

			logger.Info($"Site: {Url} - Gathering webs data");
			CollectWebs(rootWebIdentity, Url, siteId, websList, snapshotType);
			logger.Info($"Site: {Url} - Webs collected: {websList.Count}");

			return websList;
		}

		/// <summary>
		/// Walks the web tree depth first and adds each web before its children. An omitted web
		/// returns before its security is read and before recursion, so its whole subtree is
		/// skipped.
		/// </summary>
		private void CollectWebs(string webIdentity, string webUrl, string parentId, List<Web> webs, SnapshotType snapshotType)
		{
			string methodUrl = $"Web('{webUrl}') - Web Request";

			Web web = ExecuteAndParseRequest(
				() =>
				{
					string response = ExecuteRequest(RequestLibrary.RequestLibrary.GetWebQuery(webIdentity), methodUrl);
					return ParseWeb(response, parentId, methodUrl);
				},
				methodUrl);

			if (IsOmitted(web.Url))
			{
				logger.Info("Omitting service web: " + web.Url);
				return;
			}

			logger.Info("Collecting web data: " + web.Url);

			CollectWebSecurity(web, webIdentity);

			webs.Add(web);

			// For an Aic snapshot the walk stops after the first web, so the result holds at most
			// the root web.
			if (snapshotType == SnapshotType.Aic)
			{
				return;
			}

			foreach (string childWebIdentity in web.ChildWebsIdentity)
			{
				// Cancellation is checked before each child web, so a cancelled walk ends between
				// webs and not in the middle of one.
				token.ThrowIfCancellationRequested();
				CollectWebs(childWebIdentity, web.Url, web.Id, webs, snapshotType);
			}
		}

		private Web ParseWeb(string json, string parentId, string methodUrl)
		{
			logger.Debug("Response URL: " + methodUrl);
			logger.Debug(json);

			Dictionary<string, JsonTypedObject> objects = ParseResponse(json, methodUrl, ObjectName.Web);
			JsonWeb jsonWeb = GetValue<JsonWeb>(ObjectName.Web, objects);

			return JsonObjectConverter.Convert(jsonWeb, parentId);
		}

		private void CollectWebSecurity(Web web, string webIdentity)
		{
			string webUrl = web.Url;

			// The root web reuses the users already fetched in ParseSite; every other web sends
			// its own users request.
			IReadOnlyCollection<Principal> principals = !webIdentity.Equals(rootWebIdentity)
				? (IReadOnlyCollection<Principal>)GetWebUsers(webIdentity, webUrl)
				: sitePrincipals;

			web.SharePointGroups.Assign(GetWebGroups(webIdentity, webUrl));
			web.Principals.Assign(principals);

			// Role assignments are requested only for webs that break inheritance.
			if (web.HasUniqueRoleAssignments)
			{
				web.RoleAssignments.Assign(GetWebRoleAssignments(webIdentity, webUrl));
			}
		}

		private IReadOnlyCollection<RoleAssignment> GetWebRoleAssignments(string webIdentity, string webUrl)
		{
			string methodUrl = $"Web('{webUrl}') - RoleAssignments request";

			Dictionary<string, JsonTypedObject> response = ExecuteAndParseRequest(
				RequestLibrary.RequestLibrary.GetWebRoleAssingmentsQuery(webIdentity), ObjectName.Web, methodUrl);

			return JsonObjectConverter.GetRoleAssignments(GetValue<JsonWeb>(ObjectName.Web, response).RoleAssignments)
				.ToList();
		}

		/// <summary>
		/// The full groups query is tried only in ServerSideLimit mode. If the server rejects it as
		/// too costly, the id-only query runs instead. requestModes is left unchanged, so the next
		/// web tries the full query again.
		/// </summary>
		private IReadOnlyCollection<SharePointGroup> GetWebGroups(string webIdentity, string webUrl)
		{
			try
			{
				if (requestModes.UsersRequestMode == UsersRequestMode.ServerSideLimit)
				{
					return GetWebGroupsFull(webIdentity, webUrl);
				}
			}
			catch (RequestUsesTooManyResourcesException)
			{
				logger.Info("Server side limit for groups membersip expand exceeded.");
			}

			return GetWebGroupsIdOnly(webIdentity, webUrl);
		}

		private IReadOnlyCollection<SharePointGroup> GetWebGroupsFull(string webIdentity, string webUrl)
		{
			string methodUrl = $"Web('{webUrl}') - Groups FULL response request";

			Dictionary<string, JsonTypedObject> response = ExecuteAndParseRequest(
				RequestLibrary.RequestLibrary.GetWebGroupsQuery(webIdentity), ObjectName.Web, methodUrl);

			return JsonObjectConverter.GetSiteGroups(GetValue<JsonWeb>(ObjectName.Web, response).SiteGroups).ToList();
		}

		private IReadOnlyCollection<SharePointGroup> GetWebGroupsIdOnly(string webIdentity, string webUrl)
		{
			string methodUrl = $"Web('{webUrl}') - Groups ID ONLY response request";

			Dictionary<string, JsonTypedObject> response = ExecuteAndParseRequest(
				RequestLibrary.RequestLibrary.GetWebGroupsIdOnlyQuery(webIdentity), ObjectName.Web, methodUrl, true);

			List<SharePointGroup> groups =
				JsonObjectConverter.GetSiteGroups(GetValue<JsonWeb>(ObjectName.Web, response).SiteGroups).ToList();

			// Members are filled through FillPrincipal and not TryFillPrincipal, so a
			// RequestException for one member ends the whole groups call.
			foreach (SharePointGroup group in groups)
			{
				foreach (Principal member in group.Members)
				{
					FillPrincipal(member, webIdentity, webUrl);
				}
			}

			return groups;
		}

		/// <summary>
		/// Chooses one of three paths. ServerSideLimit tries the full query and falls through on a
		/// resource error. AdvancedJunctionWebQuery pages through the user info list and loads each
		/// id. Any other mode, including a failed ServerSideLimit, uses the id-only query. Users
		/// whose lookup throws RequestException are left out.
		/// </summary>
		private IReadOnlyCollection<Principal> GetWebUsers(string webIdentity, string webUrl)
		{
			try
			{
				if (requestModes.UsersRequestMode == UsersRequestMode.ServerSideLimit)
				{
					return GetWebUsersFull(webIdentity, webUrl);
				}
			}
			catch (RequestUsesTooManyResourcesException)
			{
				logger.Info("Server side limit for users membersip expand exceeded.");
			}

			if (requestModes.UsersRequestMode == UsersRequestMode.AdvancedJunctionWebQuery)
			{
				List<Principal> principals = new List<Principal>();

				foreach (Principal principalLight in GetJunctionWebUsers(webIdentity, webUrl))
				{
					if (TryFillPrincipal(principalLight, webIdentity, webUrl))
					{
						principals.Add(principalLight);
					}
				}

				return principals;
			}

			return GetWebUsersIdOnly(webIdentity, webUrl);
		}

		private IReadOnlyCollection<Principal> GetWebUsersFull(string webIdentity, string webUrl)
		{
			string methodUrl = $"Web('{webUrl}') - Users FULL response request";

			Dictionary<string, JsonTypedObject> response = ExecuteAndParseRequest(
				RequestLibrary.RequestLibrary.GetWebUsersQuery(webIdentity), ObjectName.Web, methodUrl);

			return JsonObjectConverter.GetSitePrincipals(GetValue<JsonWeb>(ObjectName.Web, response).SiteUsers).ToList();
		}

		private IReadOnlyCollection<Principal> GetWebUsersIdOnly(string webIdentity, string webUrl)
		{
			List<Principal> principals = new List<Principal>();

			string methodUrl = $"Web('{webUrl}') - Users ID ONLY response request";

			Dictionary<string, JsonTypedObject> response = ExecuteAndParseRequest(
				RequestLibrary.RequestLibrary.GetWebUsersIdOnlyQuery(webIdentity), ObjectName.Web, methodUrl, true);

			foreach (Principal principalLight in JsonObjectConverter
				         .GetSitePrincipals(GetValue<JsonWeb>(ObjectName.Web, response).SiteUsers).ToList())
			{
				if (TryFillPrincipal(principalLight, webIdentity, webUrl))
				{
					principals.Add(principalLight);
				}
			}

			return principals;
		}

		/// <summary>
		/// Pages through the web's user info list with ListItemsRowLimit rows per request and keeps
		/// one id-only Principal for each row that has an ID.
		/// </summary>
		private List<Principal> GetJunctionWebUsers(string webIdentity, string webUrl)
		{
			string methodUrl = $"Web('{webUrl}') - Junction users ID ONLY request";
			List<Principal> principals = new List<Principal>();

			logger.Info("Gathering users membership for the web: " + webIdentity);

			string pagingInfo = null;

			long count = 0;

			do
			{
				// The lambda captures pagingInfo itself, so each request uses the token from the
				// previous page: null on the first request, and the loop ends when a response
				// carries no next position.
				JsonListItems response = ExecuteAndParseRequest(() =>
				{
					string r = ExecuteRequest(
						RequestLibrary.RequestLibrary.GetWebUsersFromSiteUserInfoList(webIdentity,
							SitConfiguration.ListItemsRowLimit, pagingInfo), methodUrl);
					return ParseListItems(r, methodUrl);
				}, methodUrl, true);
				pagingInfo = response.ListItemCollectionPosition?.PagingInfo;
				foreach (JsonListItem listItem in response._Child_Items_)
				{
					count++;

					// Rows without FieldValuesAsText or without an ID are skipped without
					// producing a principal.
					if (listItem.FieldValuesAsText?.ID.HasValue == true)
					{
						principals.Add(new Principal { Id = listItem.FieldValuesAsText.ID.Value });
					}
				}
			} while (pagingInfo != null);

			logger.Info($"User collection for web '{webIdentity}' completed, {principals.Count} users collected.");

			return principals;
		}

		/// <summary>
		/// Catches only RequestException and logs it as a warning; any other exception propagates
		/// to the caller.
		/// </summary>
		private bool TryFillPrincipal(Principal principal, string webIdentity, string webUrl)
		{
			try
			{
				FillPrincipal(principal, webIdentity, webUrl);

				return true;
			}
			catch (RequestException ex)
			{
				logger.Warn("Unexpected HandleErrorStatus: " + ex.Message);

				return false;
			}
		}

		/// <summary>
		/// Copies AadId, Email, LoginName, PrincipalType and Title into the given instance and
		/// keeps its Id. A user is cached only after a successful fetch, so a failed id is
		/// requested again the next time it appears.
		/// </summary>
		private void FillPrincipal(Principal principal, string webIdentity, string webUrl)
		{
			long id = principal.Id;

			Principal user;
			if (principalCache.ContainsKey(id))
			{
				user = principalCache[id];
			}
			else
			{
				string methodUrl = $"Web('{webUrl}') - Web User with id '{id}' request";

				Dictionary<string, JsonTypedObject> response = ExecuteAndParseRequest(
					RequestLibrary.RequestLibrary.GetUserByIdQuery(webIdentity, id), ObjectName.PrincipalInfo, methodUrl, true);

				user = JsonObjectConverter.GetPrincipal(GetValue<JsonUser>(ObjectName.PrincipalInfo, response));

				principalCache.Add(id, user);
			}

			principal.AadId = user.AadId;
			principal.Email = user.Email;
			principal.LoginName = user.LoginName;
			principal.PrincipalType = user.PrincipalType;
			principal.Title = user.Title;
		}

		/// <summary>
		/// Decides what to keep per list. An omitted list that is not a sharing content type is
		/// skipped entirely. An omitted sharing list is still scanned, but only its sharing links
		/// are kept, in SharingLinks. Otherwise the list, its root folder and its content go into
		/// Content.
		/// </summary>
		public WebContent GetWebContent(Web web)
		{
			WebContent webContent = new WebContent();

			logger.Info("Web: " + web.Identity);

			foreach (KeyValuePair<List, Folder> pair in GetLists(web))
			{
				List list = pair.Key;
				Folder folder = pair.Value;

				bool skipWrite = IsOmitted(list.Url);

				if (skipWrite && !IsSharingListContentType(list.Name))
				{
					logger.Info("Omitting service document library: " + list.Url);
				}
				else
				{
					logger.Info("Collecting list and folder: " + list.Url);
					if (!skipWrite)
					{
						webContent.Content.Add(list);
						webContent.Content.Add(folder);
					}

					string meterNamePrefix = "list for url: " + list.Url + " ";
					IMeter listItemsJsonMeter, sharingLinkMeter;
					// With tracing on, each list gets its own request and parse meters; otherwise
					// EmptyMeter is used. The using blocks dispose both meters when the list is
					// done.
					if (DebugConfiguration.TraceListItemsMetrics)
					{
						listItemsJsonMeter = new RuntimeMeter(meterNamePrefix + "json",
							DebugConfiguration.MinListItemsStats);
						sharingLinkMeter = new RuntimeMeter(meterNamePrefix + "slparse",
							DebugConfiguration.MinListItemsStats);
					}
					else
					{
						listItemsJsonMeter = new EmptyMeter();
						sharingLinkMeter = new EmptyMeter();
					}

					using (IMeter mm2 = sharingLinkMeter)
					using (IMeter mm1 = listItemsJsonMeter)
					{
						foreach (var contentObj in GetListContentSafe(list, listItemsJsonMeter, sharingLinkMeter))
						{
							// Every sharing link goes into SharingLinks. It also goes into Content
							// only when neither the list nor the link URL is omitted.
							if (contentObj is SharingLink link)
							{
								webContent.SharingLinks.Add(link);
								if (!skipWrite && !IsOmitted(contentObj.Url))
								{
									webContent.Content.Add(link);
								}
							}
							else if (!skipWrite)
							{
								webContent.Content.Add(contentObj);
							}
						}
					}
				}
			}

			logger.Info($"Web: {web.Identity} - Collected content: {webContent.Content.Count}");

			return webContent;
		}

		/// <summary>
		/// Fallback chain: the single full query (only in its mode), then one lists query plus
		/// per-list requests, then the id-only path. Each step is entered on a resource error, and
		/// since the mode is not changed, each web starts again from the top.
		/// </summary>
		private IReadOnlyCollection<KeyValuePair<List, Folder>> GetLists(Web web)
		{
			if (requestModes.ListsRequestMode == ListsRequestMode.ServerSideSortByIdSortiedLocaly)
			{
				try
				{
					return GetListsFull(web);
				}
				catch (RequestUsesTooManyResourcesException)
				{
					logger.Info("Server side limit for server side sort by Id sorted locally exceeded.");
				}
			}

			try
			{
				return GetListsWithRootFolders(web);
			}
			catch (RequestUsesTooManyResourcesException)
			{
				logger.Info("Server side limit for server side sort by Id exceeded.");
			}

			return GetListsIdOnly(web);
		}

		/// <summary>
		/// One request returns all lists with their root folders. On this path no separate root
		/// folder or role-assignment requests are sent.
		/// </summary>
		private IReadOnlyCollection<KeyValuePair<List, Folder>> GetListsFull(Web web)
		{
			string webId = web.Identity;
			string methodUrl = $"Web('{web.Url}') - FULL response request - SortOutByIdList";

			logger.Info($"Web: {webId} - Gathering lists data");

			List<KeyValuePair<List, Folder>> lists = ExecuteAndParseRequest(() =>
			{
				string response = ExecuteRequest(RequestLibrary.RequestLibrary.GetFullListsQuery(webId), methodUrl);
				return ParseLists(response, web.Id, methodUrl);
			}, methodUrl);

			logger.Info($"Web: {webId} - Collected {lists.Count} lists");

			return lists;
		}

		/// <summary>
		/// Each list is paired with a root folder built from the same JSON object, with the list's
		/// id as the folder's parent.
		/// </summary>
		private List<KeyValuePair<List, Folder>> ParseLists(string json, string parentId, string methodUrl)
		{
			logger.Debug("Response URL: " + methodUrl);
			logger.Debug(json);

			List<KeyValuePair<List, Folder>> lists = new List<KeyValuePair<List, Folder>>();

			Dictionary<string, JsonTypedObject> objects = ParseResponse(json, methodUrl, ObjectName.SpoList);
			foreach (JsonList jsonList in GetValue<JsonRequestLists>(ObjectName.SpoList, objects)._Child_Items_)
			{
				List list = JsonObjectConverter.Convert(jsonList, parentId, authority);
				Folder listRootFolder = JsonObjectConverter.Convert(jsonList.RootFolder, list.Id, authority);

				KeyValuePair<List, Folder> listObject = new KeyValuePair<List, Folder>(list, listRootFolder);
				lists.Add(listObject);
			}

			return lists;
		}

		/// <summary>
		/// Sends one lists request, then per list one root folder request and, if permissions are
		/// unique, one role-assignments request. For example, 10 lists with 3 unique gives 1 + 10 +
		/// 3 = 14 requests.
		/// </summary>
		private IReadOnlyCollection<KeyValuePair<List, Folder>> GetListsWithRootFolders(Web web)
		{
			string webId = web.Identity;
			string methodUrl = $"Web('{web.Url}') - Lists request";

			logger.Info($"Web: {webId} - Gathering lists data");

			List<KeyValuePair<List, Folder>> lists = new List<KeyValuePair<List, Folder>>();

			Dictionary<string, JsonTypedObject> response = ExecuteAndParseRequest(
				RequestLibrary.RequestLibrary.GetListsQuery(webId), ObjectName.SpoList, methodUrl);
			foreach (JsonList jsonList in GetValue<JsonRequestLists>(ObjectName.SpoList, response)._Child_Items_)
			{
				List list = JsonObjectConverter.Convert(jsonList, web.Id, authority);
				Folder folder = GetListRootFolder(webId, list.Id, list.Url);

				// GetListContent uses RootFolderId as the parent of items that are not inside a
				// collected folder.
				list.RootFolderId = folder.Id;

				if (list.HasUniqueRoleAssignments)
				{
					list.RoleAssignments.Assign(GetListRoleAssignments(webId, list.Id, list.Url));
				}

				KeyValuePair<List, Folder> listObject = new KeyValuePair<List, Folder>(list, folder);
				lists.Add(listObject);
			}

			logger.Info($"Web: {webId} - Collected {lists.Count} lists");

			return lists;
		}

		/// <summary>
		/// The costliest path: after the id query, each list is fetched by id and then its root
		/// folder. For example, 10 lists with 3 unique gives 1 + 10 + 10 + 3 = 24 requests.
		/// </summary>
		private IReadOnlyCollection<KeyValuePair<List, Folder>> GetListsIdOnly(Web web)
		{
			string webId = web.Identity;
			string methodUrl = $"Web('{web.Url}') - Lists ID ONLY response request";

			logger.Info($"Web: {webId} - Gathering lists data");

			List<KeyValuePair<List, Folder>> lists = new List<KeyValuePair<List, Folder>>();

			Dictionary<string, JsonTypedObject> response = ExecuteAndParseRequest(
				RequestLibrary.RequestLibrary.GetListsIDQuery(webId), ObjectName.SpoList, methodUrl, true);
			foreach (JsonList jsonList in GetValue<JsonRequestLists>(ObjectName.SpoList, response)._Child_Items_)
			{
				// A List is built from the object identity only so that its Id can be read for the
				// by-id request.
				List list = GetList(webId, web.Id, new List(jsonList._ObjectIdentity_).Id);
				Folder folder = GetListRootFolder(webId, list.Id, list.Url);

				list.RootFolderId = folder.Id;

				if (list.HasUniqueRoleAssignments)
				{
					list.RoleAssignments.Assign(GetListRoleAssignments(webId, list.Id, list.Url));
				}

				KeyValuePair<List, Folder> listObject = new KeyValuePair<List, Folder>(list, folder);
				lists.Add(listObject);
			}

			logger.Info($"Web: {webId} - Collected {lists.Count} lists");

			return lists;
		}

		private IReadOnlyCollection<RoleAssignment> GetListRoleAssignments(string webIdentity, string listId, string listUrl)
		{
			string methodUrl = $"List('{listUrl}') - Role Assignments request";

			Dictionary<string, JsonTypedObject> response = ExecuteAndParseRequest(
				RequestLibrary.RequestLibrary.GetListRoleAssingmentsQuery(webIdentity, listId), ObjectName.List, methodUrl, true);

			return JsonObjectConverter.GetRoleAssignments(GetValue<JsonList>(ObjectName.List, response).RoleAssignments)
				.ToList();
		}

		private Folder GetListRootFolder(string webIdentity, string listId, string listUrl)
		{
			string methodUrl = $"List('{listUrl}') - List root folder request";

			Dictionary<string, JsonTypedObject> response = ExecuteAndParseRequest(
				RequestLibrary.RequestLibrary.GetListRootFolderQuery(webIdentity, listId), ObjectName.List, methodUrl, true);

			return JsonObjectConverter.Convert(GetValue<JsonList>(ObjectName.List, response).RootFolder, listId, authority);
		}

		private List GetList(string webIdentity, string parentId, string listId)
		{
			string methodUrl = $"List('{listId}') - List request";

			Dictionary<string, JsonTypedObject> response = ExecuteAndParseRequest(
				RequestLibrary.RequestLibrary.GetListByIDQuery(webIdentity, listId), ObjectName.List, methodUrl, true);

			return JsonObjectConverter.Convert(GetValue<JsonList>(ObjectName.List, response), parentId, authority);
		}

		/// <summary>
		/// An access-denied error is logged, recorded as a collect warning and turned into empty
		/// content, so GetWebContent moves on to the next list. Items already read from earlier
		/// pages of that list are discarded. Other exceptions propagate.
		/// </summary>
		private List<ListContentObject> GetListContentSafe(List list, IMeter requestMeter, IMeter parseMeter)
		{
			List<ListContentObject> listContent;
			try
			{
				listContent = GetListContent(list, requestMeter, parseMeter);
			}
			catch (RequestAccessDeniedException ex)
			{
				string message = string.Format(Resources.FailedToCollectObjectAccessDeniedFormat, Environment.NewLine, ex.Message);
				logger.Warn(message);
				collectStatus.AddCollectWarning(message);
				listContent = new List<ListContentObject>();
			}

			return listContent;
		}

		/// <summary>
		/// Pages through a list's items, drops duplicates by Id, and records each folder's FileRef.
		/// Parents are assigned only after every page has been read, because a folder can arrive on
		/// a later page than its children.
		/// </summary>
		private List<ListContentObject> GetListContent(List list, IMeter requestMeter, IMeter parseMeter)
		{
			string listId = list.Identity;

			logger.Info("Gathering List items for list: " + listId);

			Dictionary<string, ListContentObject> listObjects = new Dictionary<string, ListContentObject>();
			Dictionary<string, string> folders = new Dictionary<string, string>();
			string pagingInfo = null;
			long itemCount = 0;
			do
			{
				// The debug cap is checked only before each page and with a strict greater-than.
				// With a cap of 100 and 60 rows per page, page two still runs (60 is not over 100)
				// and the loop stops at 120 items.
				if (DebugConfiguration.MaxListItems > 0 && itemCount > DebugConfiguration.MaxListItems)
				{
					break;
				}

				token.ThrowIfCancellationRequested();
				string methodUrl;
				string request;
				// Sharing-content-type lists and Batches mode read full rows. Otherwise a light
				// query returns ids, and each row costs one extra GetListItem request.
				bool isFullRequestModeEnabled = IsSharingListContentType(list.Name) ||
				                                requestModes.ListitemRequestMode ==
				                                ListitemRequestMode.Batches;
				if (isFullRequestModeEnabled)
				{
					methodUrl = $"List('{list.Url}') - FULL response request";
					request = RequestLibrary.RequestLibrary.GetListItemsQuery(listId,
						SitConfiguration.ListItemsRowLimit, pagingInfo, IsSharingListContentType(list.Name));
				}
				else
				{
					methodUrl = $"List('{list.Url}') - FULL response id only request";
					request = RequestLibrary.RequestLibrary.GetListItemsLightQuery(listId,
						SitConfiguration.ListItemsRowLimit, pagingInfo);
				}

				JsonListItems response = ExecuteAndParseRequest(() =>
				{
					string r = requestMeter.Execute(() => ExecuteRequest(request, methodUrl));
					return parseMeter.Execute(() => ParseListItems(r, methodUrl));
				}, methodUrl, true);

				pagingInfo = response.ListItemCollectionPosition?.PagingInfo;
				foreach (JsonListItem content in response._Child_Items_)
				{
					itemCount++;

					ListContentObject contentObject;
					if (isFullRequestModeEnabled)
					{
						contentObject = JsonObjectConverter.Convert(content, authority,
							configuration.SitConfiguration.IncludeSharingListContentTypes);
					}
					else
					{
						contentObject = GetListItem(list, requestMeter, parseMeter, content.Id);
					}

					// The converter can return null for a row; such rows are skipped.
					if (contentObject == null)
					{
						continue;
					}

					// An omitted URL drops the object unless it is a sharing link, since links are
					// filtered in GetWebContent.
					if (IsOmitted(contentObject.Url) &&
					    !(contentObject is SharingLink)) //Omit sharing links URLs as they will be validate later
					{
						logger.Info("Omitting service list item: " + contentObject.Url);
					}
					else if (!SitConfiguration.CollectListItems && contentObject is ListItem item)
					{
						logger.Info("Write: " + contentObject.Url + " - Omitting - List Type " + item.ContentType);
					}
					else if (!listObjects.ContainsKey(contentObject.Id))
					{
						listObjects.Add(contentObject.Id, contentObject);

						if (contentObject is Folder)
						{
							folders.Add(contentObject.FileRef, contentObject.Id);
						}
					}
				}

				if (DebugConfiguration.TraceListItemsMetrics)
				{
					logger.Info("Time spent on collecting " + list.Url + ": " + itemCount + " items of " +
					        list.ItemsCount);
				}
			} while (pagingInfo != null);

			foreach (ListContentObject item in listObjects.Values)
			{
				// An item whose FileDirRef equals a collected folder's FileRef gets that folder as
				// parent. Anything else, including items in omitted folders, gets the list's root
				// folder.
				item.ParentId = folders.ContainsKey(item.FileDirRef) ? folders[item.FileDirRef] : list.RootFolderId;
			}

			logger.Info("List items collection completed: " + listId + ", item count: " + listObjects.Count);

			return listObjects.Values.ToList();
		}

		/// <summary>
		/// Loads one item by id through the same meters as the paged query and converts it the same
		/// way as a full row.
		/// </summary>
		private ListContentObject GetListItem(List list, IMeter requestMeter, IMeter parseMeter,
			int itemId)
		{
			string methodUrl = $"List('{list.Url}')/{itemId} - Item";

			JsonListItem jsonItem = ExecuteAndParseRequest(() =>
			{
				string response =
					requestMeter.Execute(() => ExecuteRequest(RequestLibrary.RequestLibrary.GetListItemById(list.Identity, itemId),
						methodUrl));
				return parseMeter.Execute(() => ParseListItem(response, methodUrl));
			}, methodUrl, true);

			return JsonObjectConverter.Convert(jsonItem, authority,
				configuration.SitConfiguration.IncludeSharingListContentTypes);
		}

		private JsonListItems ParseListItems(string json, string methodUrl)
		{
			logger.Debug("Response URL: " + methodUrl);
			logger.Debug(json);

			Dictionary<string, JsonTypedObject> objects = ParseResponse(json, methodUrl, ObjectName.ListItemsFull);
			JsonListItems response = GetValue<JsonListItems>(ObjectName.ListItemsFull, objects);

			return response;
		}

		private JsonListItem ParseListItem(string json, string methodUrl)
		{
			logger.Debug("Response URL: " + methodUrl);
			logger.Debug(json);

			Dictionary<string, JsonTypedObject> objects = ParseResponse(json, methodUrl, ObjectName.ListItem);
			JsonListItem response = GetValue<JsonListItem>(ObjectName.ListItem, objects);

			return response;
		}

		/// <summary>
		/// Exact membership test of the list name in the configured collection of sharing content
		/// types.
		/// </summary>
		private bool IsSharingListContentType(string listName)
		{
			return configuration.SitConfiguration.IncludeSharingListContentTypes.Contains(listName);
		}

		/// <summary>
		/// Checks every configured entry in order without stopping, so the last match wins. An
		/// entry matches by URL wildcard when IsScContainsUrl is set and by id wildcard otherwise.
		/// With no match the defaults are kept.
		/// </summary>
		private SiteRequestModes ResolveRequestModes(string url, string id, SitConfiguration sitConfiguration)
		{
			SiteRequestModes modes = defaultRequestModes;
			foreach (ScRequestMode scInfo in sitConfiguration.ScRequestModes)
			{
				if (scInfo.IsScContainsUrl)
				{
					if (OmitHelper.IsMatchWildcard(scInfo.Url, url))
					{
						modes = new SiteRequestModes(scInfo.UsersRequestMode, scInfo.ListsRequestMode,
							scInfo.ListitemRequestMode);
					}
				}
				else if (OmitHelper.IsMatchWildcard(scInfo.Id, id))
				{
					modes = new SiteRequestModes(scInfo.UsersRequestMode, scInfo.ListsRequestMode,
						scInfo.ListitemRequestMode);
				}
			}

			logger.Info($"Web: {url} - Web ID: {id} - Workflows user request mode: {modes.UsersRequestMode} " +
			        $"- Workflows list request mode: {modes.ListsRequestMode} - Workflows list item request mode: {modes.ListitemRequestMode}");

			return modes;
		}

		/// <summary>
		/// True when any configured omit mask matches the URL as a wildcard; with no masks nothing
		/// is omitted.
		/// </summary>
		private bool IsOmitted(string url)
		{
			return SitConfiguration.OmitUrls.Any(omitMask => OmitHelper.IsMatchWildcard(omitMask, url));
		}
	}
}
