/*
 * Maps deserialized JSON models of a tenant, sites, webs, lists, folders, list items, users and
 * groups into the collector's object model. Each public Convert overload builds one object. Shared
 * private helpers join a site URL with a relative path and trim trailing slashes, strip a wrapper
 * from identifiers, split delimited domain lists, and flatten role assignments into one entry per
 * principal and permission level. Role assignments are copied only for objects that report unique
 * role assignments. The JsonSite overload needs a SiteInfo built beforehand, because it takes
 * sharing and domain settings from that SiteInfo rather than from the JsonSite.
 */
using Ellavan.O365.Spa.Sit.Collect.JsonModel;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.Collect
{
    static class JsonObjectConverter
    {
        /// <summary>
        /// One serializer instance is shared by every call that parses the AvailableLinks JSON
        /// text.
        /// </summary>
        private static readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();

        /// <summary>
        /// The tenant's domain lists are split on spaces, unlike the comma split used for site
        /// properties. When ds is null, AllowGuestsToAccessO365GroupContent keeps its default
        /// value.
        /// </summary>
        public static Tenant Convert(JsonTenant jsonTenant, DirectorySettings ds)
        {
            var tenant = new Tenant(jsonTenant._ObjectIdentity_)
            {
                Url = GetUrl(jsonTenant.RootSiteUrl.ToString(), null),
                GuestSharingGroupAllowListInTenant = jsonTenant.GuestSharingGroupAllowListInTenant,
                WhoCanShareAllowListInTenant = jsonTenant.WhoCanShareAllowListInTenant,
                ODBSharingCapability = (SharingCapability)jsonTenant.ODBSharingCapability,
                SharingCapability = (SharingCapability)jsonTenant.SharingCapability,
                ShowAllUsersClaim = jsonTenant.ShowAllUsersClaim,
                ShowEveryoneClaim = jsonTenant.ShowEveryoneClaim,
                SharingAllowedDomainList = ConvertToStringList(jsonTenant.SharingAllowedDomainList, ' '),
                SharingBlockedDomainList = ConvertToStringList(jsonTenant.SharingBlockedDomainList, ' '),
                SharingDomainRestrictionMode = (SharingDomainRestrictionModes)jsonTenant.SharingDomainRestrictionMode
            };
            // These calls run after the initializer because they read the allow-list strings the
            // initializer has just copied onto the tenant, and they fill the tenant's own
            // collections.
            ConvertToSharingAces(tenant.GuestSharingGroupList, tenant.GuestSharingGroupAllowListInTenant);
            ConvertToSharingAces(tenant.WhoCanShareList, tenant.WhoCanShareAllowListInTenant);

            if (ds != null)
                tenant.AllowGuestsToAccessO365GroupContent = ds.AllowGuestsToAccessO365GroupContent;

            return tenant;
        }

        public static SiteInfo Convert(JsonSiteProperty jsonSiteProperty, SiteType siteType)
        {
            return new SiteInfo
            {
                Url = jsonSiteProperty.Url.ToString(),
                Title = jsonSiteProperty.Title,
                LockState = jsonSiteProperty.LockState,
                SharingCapability = jsonSiteProperty.SharingCapability,
                DenyAddAndCustomizePages = jsonSiteProperty.DenyAddAndCustomizePages,
                SiteType = siteType,
                StorageUsage = jsonSiteProperty.StorageUsage,
                SharingAllowedDomainList = ConvertToStringList(jsonSiteProperty.SharingAllowedDomainList, ','),
                SharingBlockedDomainList = ConvertToStringList(jsonSiteProperty.SharingBlockedDomainList, ','),
                SharingDomainRestrictionMode = (SharingDomainRestrictionModes)jsonSiteProperty.SharingDomainRestrictionMode
            };
        }

        /// <summary>
        /// Null or empty input gives an empty list rather than null. Any other input is split as
        /// is, so "a.com,,b.com" with ',' yields three entries, one of them empty.
        /// </summary>
        private static List<string> ConvertToStringList(string _Object_Identity_, char delimiter)
        {
            return string.IsNullOrEmpty(_Object_Identity_) ? new List<string>() : _Object_Identity_.Split(delimiter).ToList();
        }

        /// <summary>
        /// Splits the text on double quotes and adds a SharingAce for the part that follows each
        /// matching part. For example, a"b"c splits into a, b and c; if a passes the test, b
        /// becomes an IdentityName.
        /// </summary>
        private static void ConvertToSharingAces(System.Collections.Generic.ICollection<SharingAce> list, string SharingAllowedDomainList)
        {
            if (string.IsNullOrEmpty(SharingAllowedDomainList)) return;

            var parts = SharingAllowedDomainList.Split('"');

            for (int i = 0; i < parts.Length; i++)
            {
                // The bounds check keeps parts[i+1] in range when the matching part is the last
                // one, and an empty following part adds nothing.
                if (!string.IsNullOrEmpty(parts[i]) && parts[i].Contains(o.kl(584478111)) && i + 1 < parts.Length && !(string.IsNullOrEmpty(parts[i+1])))
                    list.Add(new SharingAce { IdentityName = parts[i+1] });
            }
        }

        /// <summary>
        /// Lock status and the restrict-limited-access flag come from the JsonSite itself. Sharing,
        /// domain and team fields are copied from siteInfo, so siteInfo must not be null.
        /// </summary>
        public static Site Convert(JsonSite jsonSite, SiteInfo siteInfo)
        {
            var rootWeb = jsonSite.RootWeb;
            return new Site(jsonSite._ObjectIdentity_)
            {
                Name = rootWeb.Title,
                Url = GetUrl(jsonSite.Url.ToString(), null),
                SiteType = siteInfo.SiteType,
                LockStatus = GetLockState(jsonSite),
                RootWeb = GetId(rootWeb.Id),
                SharingCapability = (SharingCapability )siteInfo.SharingCapability,
                DenyAddAndCustomizePages = (DenyAddAndCustomizePages)siteInfo.DenyAddAndCustomizePages,
                RestrictLimitedAccessPermissions = IsTargetWeb(jsonSite),
                SharingAllowedDomainList = siteInfo.SharingAllowedDomainList,
                SharingBlockedDomainList = siteInfo.SharingBlockedDomainList,
                SharingDomainRestrictionMode = siteInfo.SharingDomainRestrictionMode,
                TeamId = siteInfo.TeamId,
                TeamName = siteInfo.TeamName,
                DefaultChannel = siteInfo.TeamDefaultChannel
            };
        }

        /// <summary>
        /// Only the identities of child webs are stored here. The child webs are not converted, and
        /// parentId is supplied by the caller.
        /// </summary>
        public static Web Convert(JsonWeb jsonWeb, string parentId)
        {
            var spWeb = new Web(jsonWeb._ObjectIdentity_)
            {
                Name = jsonWeb.Title,
                Url = GetUrl(jsonWeb.Url.ToString(), null),
                ParentId = parentId,
                HasUniqueRoleAssignments = jsonWeb.HasUniqueRoleAssignments,
            };

            spWeb.Levels.Assign(ConvertToLocations(jsonWeb.RoleDefinitions));
            spWeb.ChildWebsIdentity.Assign(jsonWeb.Webs._Child_Items_.Select(w => w._ObjectIdentity_));
            return spWeb;
        }

        /// <summary>
        /// The list URL joins DefaultViewUrl onto siteUrl through GetUrl, which throws if
        /// DefaultViewUrl is null or empty.
        /// </summary>
        public static List Convert(JsonList jsonList, string parentId, string siteUrl)
        {
            var spList = new List(jsonList._ObjectIdentity_)
            {
                Name = jsonList.Title,
                Url = GetUrl(jsonList.DefaultViewUrl, siteUrl),
                ParentId = parentId,
                RootFolderId = GetId(jsonList?.RootFolder?.UniqueId),
                HasUniqueRoleAssignments = jsonList.HasUniqueRoleAssignments,
                ItemsCount = jsonList.ItemCount
            };

            if (spList.HasUniqueRoleAssignments)
                spList.RoleAssignments.Assign(GetRoleAssignments(jsonList.RoleAssignments));

            return spList;
        }

        /// <summary>
        /// Chooses the object type from the content type name, treating a missing content type as
        /// Constants.Item. Documents become File, folders become Folder, names in
        /// knownListItemContentTypes become SharingLink, and all others become ListItem with the
        /// name kept. Callers must handle a null result, which occurs when a known content type
        /// lacks its sharing fields.
        /// </summary>
        public static ListContentObject Convert(JsonListItem jsonFileSystemObject, string siteUrl, IEnumerable<string> knownListItemContentTypes)
        {
            ListContentObject spFileSystemObject = null;

            string contentType = jsonFileSystemObject.ContentType?.Name ?? Constants.Item;

            if (contentType == Constants.Document)
            {
                spFileSystemObject = new File(jsonFileSystemObject._ObjectIdentity_, GetId(jsonFileSystemObject.UniqueId));
            }
            else if (contentType == Constants.Folder)
            {
                spFileSystemObject = new Folder(jsonFileSystemObject._ObjectIdentity_, GetId(jsonFileSystemObject.UniqueId));
            }
            else if (knownListItemContentTypes.Contains(contentType))
            {
                spFileSystemObject = GetSharingLink(jsonFileSystemObject);
                
                if (spFileSystemObject == null)
                    return null;
            }
            else
            {
                spFileSystemObject = new ListItem(jsonFileSystemObject._ObjectIdentity_, GetId(jsonFileSystemObject.UniqueId)) { ContentType = contentType };
            }

            // These common fields are set after the branch so that they apply to whichever subtype
            // was created.
            spFileSystemObject.Name = jsonFileSystemObject.DisplayName;
            spFileSystemObject.Url = GetUrl(jsonFileSystemObject.FileRef, siteUrl);
            spFileSystemObject.FileRef = jsonFileSystemObject.FileRef;
            spFileSystemObject.FileDirRef = jsonFileSystemObject.FileDirRef;
            spFileSystemObject.HasUniqueRoleAssignments = jsonFileSystemObject.HasUniqueRoleAssignments;

            if (spFileSystemObject.HasUniqueRoleAssignments)
                spFileSystemObject.RoleAssignments.Assign(GetRoleAssignments(jsonFileSystemObject.RoleAssignments));

            return spFileSystemObject;
        }

        /// <summary>
        /// Returns null unless FieldValuesAsText, AvailableLinks and SharingDocId are all present.
        /// </summary>
        private static SharingLink GetSharingLink(JsonListItem jsonFileSystemObject)
        {
            var jsonFieldValuesAsText = jsonFileSystemObject.FieldValuesAsText;

            if (jsonFieldValuesAsText == null || jsonFieldValuesAsText.AvailableLinks == null || jsonFieldValuesAsText.SharingDocId == null) return null;

            var sharingLink = new SharingLink(jsonFileSystemObject._ObjectIdentity_, GetId(jsonFileSystemObject.UniqueId)) 
            {
                SharingDocId = jsonFieldValuesAsText.SharingDocId
            };
            sharingLink.AvailableLinks.Assign(ConvertToAvailableLinks(jsonFieldValuesAsText.AvailableLinks));

            return sharingLink;
        }

        /// <summary>
        /// Parses AvailableLinks as a JSON array. Each element that is a JSON object comes back as
        /// a dictionary, is serialized again, and is then deserialized as an AvailableLink. Array
        /// elements that are not objects are skipped.
        /// </summary>
        private static List<AvailableLink> ConvertToAvailableLinks(string availableLinks)
        {
            var availableLinksObjectList = new List<AvailableLink>();

            var availableLinksObjectArray = _serializer.Deserialize<object[]>(availableLinks);

            foreach (var obj in availableLinksObjectArray)
            {
                if (obj is Dictionary<string, object>)
                {
                    string availableLinksAsText = string.Empty;

                    availableLinksAsText = _serializer.Serialize((Dictionary<string, object>)obj);

                    var linkItem = _serializer.Deserialize<AvailableLink>(availableLinksAsText);
                    availableLinksObjectList.Add(linkItem);

                }

            }

            return availableLinksObjectList;
        }

        /// <summary>
        /// When ListItemAllFields is absent, HasUniqueRoleAssignments keeps its default and no role
        /// assignments are read.
        /// </summary>
        public static Folder Convert(JsonFolder folder, string parentId, string siteUrl)
        {
            Folder spFolder = new Folder(folder._ObjectIdentity_, GetId(folder.UniqueId))
            {
                Name = folder.Name,
                Url = GetUrl(folder.ServerRelativeUrl, siteUrl),
                ParentId = parentId
            };

            if(folder.ListItemAllFields != null)
            {
                spFolder.HasUniqueRoleAssignments = folder.ListItemAllFields.HasUniqueRoleAssignments;

                if (spFolder.HasUniqueRoleAssignments)
                    spFolder.RoleAssignments.Assign(GetRoleAssignments(folder.ListItemAllFields.RoleAssignments));
            }
            
            return spFolder;
        }

        /// <summary>
        /// Null or empty values are returned unchanged, as are values that do not start with the
        /// checked prefix. Otherwise every occurrence of GuidPrefix and GuidSuffix is removed,
        /// wherever it appears in the string.
        /// </summary>
        private static string GetId(string _Object_Identity_)
        {
            if (string.IsNullOrEmpty(_Object_Identity_))
                return _Object_Identity_;

            if (!_Object_Identity_.StartsWith(o.kl(584475229)))
                return _Object_Identity_;

            return _Object_Identity_.Replace(Constants.GuidPrefix, string.Empty).Replace(Constants.GuidSuffix, string.Empty);
        }

        /// <summary>
        /// Produces the wrapped form used for the exact string comparison with feature DefinitionId
        /// values in IsTargetWeb.
        /// </summary>
        private static string WrapId(string id)
        {
            return Constants.GuidPrefix + id + Constants.GuidSuffix;
        }

        private static string FormatId(string id)
        {
            return new Guid(id).ToString(Constants.DashedGuidFormat);
        }

        /// <summary>
        /// An empty target throws ArgumentNullException. Without a site URL, the target is returned
        /// with its trailing slashes trimmed. For example, site "/sites/a" and target "Lists/Docs/"
        /// gain a joining slash and give "/sites/a/Lists/Docs".
        /// </summary>
        private static string GetUrl(string taget_url, string site_url)
        {
            if(string.IsNullOrEmpty(taget_url))
                throw new ArgumentNullException(Constants.TargetUrlParameter);

            if (string.IsNullOrEmpty(site_url))
                return taget_url.TrimEnd('/');

            var sb = new StringBuilder(site_url.Length + taget_url.Length + 1);
            sb.Append(site_url.TrimEnd('/'));
            if(!site_url.EndsWith(Constants.Slash, StringComparison.OrdinalIgnoreCase) && !taget_url.StartsWith(Constants.Slash, StringComparison.OrdinalIgnoreCase))
                sb.Append('/');

            sb.Append(taget_url);
            return sb.ToString().TrimEnd('/');
        }

        /// <summary>
        /// Returns true when the site's feature collection contains the restrict-limited-access
        /// feature. The match uses ordinal string equality against the wrapped id, so it is
        /// case-sensitive.
        /// </summary>
        private static bool IsTargetWeb(JsonSite jsonSite)
        {
            var restrictLimitedAccessPermissionsFeatureId = WrapId(Constants.protectLimitedAccessPermisionsFeatureId);

            return jsonSite.Features._Child_Items_.FirstOrDefault(f => f.DefinitionId == restrictLimitedAccessPermissionsFeatureId) != null;
        }
       
        /// <summary>
        /// Only the ReadOnly flag is checked, so every other state maps to NoLocked.
        /// </summary>
        private static LockStatus GetLockState(JsonSite jsonSite)
        {
            if (jsonSite.ReadOnly)
                return LockStatus.ReadOnly;

            return LockStatus.NoLocked;
        }

        private static IEnumerable<Level> ConvertToLocations(JsonCollection<JsonRoleDefinition> definitions)
        {
            return definitions._Child_Items_.Select(d => Convert(d));
        }

        private static Level Convert(JsonRoleDefinition role)
        {
            Level level = new Level
            {
                Id = role.Id,
                Name = role.Name,
                Mask = Convert(role.BasePermissions)
            };

            return level;
        }

        /// <summary>
        /// Builds a 64-bit mask with High in the upper 32 bits and Low in the lower 32 bits. For
        /// example, High 1 and Low 3 give 0x0000000100000003.
        /// </summary>
        private static RolePermissions Convert(JsonBasePermissions basePermissions)
        {
            return (RolePermissions)(((ulong)basePermissions.High << 32) | basePermissions.Low);
        }

        /// <summary>
        /// Produces one RoleAssignment per pair of principal and role definition binding. A
        /// principal bound to two levels yields two entries, and a null collection yields an empty
        /// sequence.
        /// </summary>
        public static IEnumerable<RoleAssignment> GetRoleAssignments(JsonCollection<JsonRoleAssignment> roleAssignments)
        {
            if (roleAssignments == null)
                return Enumerable.Empty<RoleAssignment>();

            List<RoleAssignment> list = new List<RoleAssignment>();
            foreach (var record in roleAssignments._Child_Items_)
            {
                foreach (var role in record.RoleDefinitionBindings._Child_Items_)
                {
                    list.Add(new RoleAssignment
                    {
                        LevelId = role.Id,
                        PrincipalId = record.PrincipalId
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Returns a deferred Select, so principals are built again each time the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<Principal> GetSitePrincipals(JsonCollection<JsonUser> users)
        {
            return users._Child_Items_.Select(u => GetPrincipal(u));
        }

        public static IEnumerable<SharePointGroup> GetSiteGroups(JsonCollection<JsonGroup> groups)
        {
            return groups._Child_Items_.Select(g => Convert(g));
        }

        /// <summary>
        /// AadId is null when the user has no AadObjectId. PrincipalType is a direct numeric cast.
        /// </summary>
        public static Principal GetPrincipal(JsonUser user)
        {
            Principal principal = new Principal
            {
                Id = user.Id,
                AadId = user.AadObjectId?.NameId,
                LoginName = user.LoginName,
                Title = user.Title,
                PrincipalType = (PrincipalType)user.PrincipalType,
                Email = user.Email,
                IsSiteAdmin = user.IsSiteAdmin
            };

            return principal;
        }

        /// <summary>
        /// Group members are converted with the same GetPrincipal mapping that is used for site
        /// users.
        /// </summary>
        private static SharePointGroup Convert(JsonGroup group)
        {
            var spGroup = new SharePointGroup()
            {
                Id = group.Id,
                LoginName = group.LoginName,
                Title = group.Title
            };

            spGroup.Members.Assign(group.Users._Child_Items_.Select(u => GetPrincipal(u)));

            return spGroup;
        }
    }
}
