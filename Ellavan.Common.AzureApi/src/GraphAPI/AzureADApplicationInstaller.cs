/*
 * Finds or creates an Azure AD application registration over a Graph API connection and brings it
 * in line with an IAzureApplicationCreationSource: display name, reply URLs, web homepage,
 * required resource access, its service principal, Directory Readers membership, delegated OAuth2
 * grants and, for web apps, app role assignments. Both public Verify entry points funnel into
 * RequireApplicationVersion. It finds the app by appId or display name, or creates it and polls
 * until it is readable, and then ensures the service principal before any grant work, since grants
 * and assignments are built from that principal's ObjectId. Property and permission checks edit
 * the in-memory application and only report whether one Graph update is needed. ApplicationWrapper
 * separately holds one existing application, keeps a pending-update flag that authorization
 * managers can raise, and checks app role permissions against it without changing it.
 */
using Ellavan.Common.AzureApi.GraphAPI.Models;
using Ellavan.Common.AzureApi.GraphApi.Helpers;
using Ellavan.Common.AzureApi.GraphApi.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using AzureAPIResources = Ellavan.Common.AzureApi.Resources.AzureAPIResources;

namespace Ellavan.Common.AzureApi.GraphApi
{
    /// <summary>
    /// Wraps one application that must already exist in the directory; the constructor throws
    /// AzureApplicationException when no application has the given appId, so a constructed wrapper
    /// always holds a non-null application.
    /// </summary>
    public class ApplicationWrapper
    {
        /// <summary>
        /// Connection used for every lookup and update made through this wrapper.
        /// </summary>
        readonly IGraphApiConnection _connection;
        /// <summary>
        /// Fetched once in the constructor and never reloaded, so changes made elsewhere in the
        /// directory are not seen here.
        /// </summary>
        readonly GraphAPI.Models.Application _application;
        /// <summary>
        /// Set when an authorization manager reports a change and cleared by Update; it stays
        /// raised across several Authorize calls until Update runs.
        /// </summary>
        bool _updated;

        public ApplicationWrapper(IGraphApiConnection connection, string appId)
        {
            _connection = connection;

            _application = GetApplicationByAppId(appId);
            if (_application == null)
            {
                throw new AzureApplicationException("Application with Application Id: " + appId + " not found.");
            }
        }

        private GraphAPI.Models.Application GetApplicationByAppId(string appGuid)
        {
            // The appId match ignores case, so "ABC-1" and "abc-1" select the same application.
            return GetApplicationForPredicate(_connection, app => app.appId.Equals(appGuid, StringComparison.OrdinalIgnoreCase));
        }

        private static GraphAPI.Models.Application GetApplicationForPredicate(IGraphApiConnection connection, Predicate<GraphAPI.Models.Application> app)
        {
            // Lists every application over the connection and returns the first one the predicate
            // accepts, or null when none does; the cost grows with the number of applications in
            // the directory.
            var appInCloud = GraphObjectsHelper.GetAll<GraphAPI.Models.Application>(connection)
                .FirstOrDefault(c => app(c));

            return appInCloud;
        }

        public void Authorize(IApplicationAuthorizationManager manager)
        {
            // ORs the manager's result into the current flag, so a later manager that reports no
            // change cannot clear a change reported earlier.
            SetUpdated(Updated | manager.Verify(_connection, _application));
        }

        public bool CheckApplicationPermissions(IEnumerable<KeyValuePair<string, string>> permissions)
        {
            var sp = GetServicePrincipal();

            // Checks application (role) permissions only, because the delegations argument keeps
            // its default of false.
            return PrimaryCheckPermissions(permissions);
        }

        public void Update()
        {
            // Pushes the in-memory application, then blocks the calling thread for 60 seconds
            // before clearing the pending-update flag.
            GraphObjectsHelper.Update(_connection, _application);
            Thread.Sleep(60*1000);
            SetUpdated(false);
        }

        public GraphAPI.Models.Application Application => _application;

        public bool Updated => _updated;

        private void SetUpdated(bool val)
        {
            _updated = val;
        }

        public ServicePrincipal GetServicePrincipal()
        {
            var sp = ServicePrincipalHelper.GetByAppId(_connection, _application.appId);

            return sp;
        }

        /// <summary>
        /// Returns true only if every listed permission is already present in the application's
        /// required resource access; null or empty input gives true. It never edits the
        /// application.
        /// </summary>
        private bool PrimaryCheckPermissions(IEnumerable<KeyValuePair<string, string>> permissions, bool delegations = false)
        {
            var ans = true;

            if (permissions != null)
            {
                foreach (var perm in permissions)
                {
                    // Each pair maps a resource service principal key to a permission name, which
                    // is resolved to that resource's permission id.
                    var permExtId = delegations
                        ? ServicePrincipalHelper.GetDelegatePermissionId(_connection, perm.Key, perm.Value)
                        : ServicePrincipalHelper.GetAppRolePermissionId(_connection, perm.Key, perm.Value);

                    // A permission name the resource does not expose ends the whole check with an
                    // exception instead of counting as missing.
                    if (string.IsNullOrEmpty(permExtId))
                    {
                        var error = string.Format(AzureAPIResources.ServicePrincipalHasNoPermissionError,
                            ServicePrincipalHelper.GetServicePrincipalName(perm.Key), perm.Value);
                        Trace.TraceError("Service principal Id: " + perm.Key + " permission: " + perm.Value);

                        throw new AzureApplicationException(error);
                    }

                    // The final argument is true for app role permissions and false for delegated
                    // scopes, which tells the helper which kind of access entry to look for.
                    ans &= ApplicationHelper.CheckRequiredApplicationPermission(_application, perm.Key, permExtId,
                        !delegations);
                }
            }

            return ans;
        }
    }

    /// <summary>
    /// Static entry points that make a web or native application registration match a creation
    /// source and return the verified application.
    /// </summary>
    public class AzureADApplicationInstaller
    {
        /// <summary>
        /// This method searches an Azure Web Application in the directory 
        /// and updates its properties and permissions; or 
        /// if Azure Web Application with the provided ID or Unique matching display name doesn't exist then creates a new one.
        /// </summary>
        /// <param name="appId">Application GUID. If provider empty application search using application display name.</param>
        /// <returns>Updated or created Azure Web Application</returns>
        public static GraphAPI.Models.Application VerifyWebAppApplicationForMO(GraphApiConnection gConn, string appId, IAzureApplicationCreationSource crtSource)
        {
            // false selects the web client type, which also enables application permissions,
            // homepage handling and app role assignments.
            return RequireApplicationVersion(gConn, appId, crtSource, false);
        }

        /// <summary>
        /// Verifies Application properties and permissions. 
        /// Checks if Service principal exists.
        /// Adds missing permissions and settings and returns true if the application needs to be updated.
        /// </summary>
        public static bool CheckPropsAndPermissions(IGraphApiConnection gConn, GraphAPI.Models.Application app,
            bool nativeApp, IAzureApplicationCreationSource crtSource)
        {
            // Delegated permissions apply to both client types; passing true for setPermissions
            // means missing entries are added to the application right away.
            var ans = CheckPermission(gConn, app, crtSource.GetRequiredDelegatedPermissions(), true, true);

            if (!nativeApp)
            {
                // The CheckPermission call sits left of || so it always runs and adds missing
                // entries even when ans is already true; with ans first, short-circuiting would
                // skip it.
                ans = CheckPermission(gConn, app, crtSource.GetRequiredApplicationPermissions(), false, true) ||
                      // update application properties if needed
                      ans;
            }

            // Same ordering: property fixes are applied whatever the earlier results were.
            ans = CheckApplicationProperties(app, crtSource, nativeApp) ||
                  ans;

            // An application with no service principal also counts as needing an update.
            ans = !IsValidApplication(gConn, app) || ans;

            return ans;
        }


        public static bool IsValidApplication(IGraphApiConnection gConn, GraphAPI.Models.Application app)
        {
            // Valid here means only that a service principal exists for the application's appId.
            return ServicePrincipalHelper.GetByAppId(gConn, app.appId) != null;
        }

        /// <summary>
        /// This method searches Azure applications with provided display name 
        /// and returns first matched application of the requested client type.
        /// </summary>
        public static GraphAPI.Models.Application SearchAppByUri(IGraphApiConnection gConn,
            IAzureApplicationCreationSource crtSource,
            bool nativeApp)
        {
            // The lookup is by display name and client type only; the unique URI from the source
            // is not used to find the application.
            var app = ApplicationHelper.GetFirstOrDefaultApplication(gConn, crtSource.GetDisplayName(),
                nativeApp);

            return app;
        }

        /// <summary>
        /// This method searches an Azure Native Application in the directory 
        /// and updates its properties and permissions; or 
        /// if Azure Application with the provided ID or Unique matching display name doesn't exist then creates a new one.
        /// </summary>
        /// <param name="appId">Application GUID. If provider empty application search using application display name.</param>
        /// <param name="crtSource">Azure application settings and properties</param>
        /// <returns>Updated or created Azure native application</returns>
        public static GraphAPI.Models.Application VerifyNativeApplicationForMO(GraphApiConnection gConn, string appId, IAzureApplicationCreationSource crtSource)
        {
            // true selects the native client type: no application permissions, no homepage change
            // and no app role assignments.
            return RequireApplicationVersion(gConn, appId, crtSource, true);
        }

        private static GraphAPI.Models.Application RequireApplicationVersion(GraphApiConnection gConn, string appId, IAzureApplicationCreationSource crtSource, bool nativeApp)
        {
            Trace.TraceInformation("Trace: RequireApplicationVersion.");
            GraphAPI.Models.Application exApp = null;
            // A non-empty appId makes the lookup strict: if that id is not found, a new
            // application is created below instead of searching by name.
            if (!string.IsNullOrEmpty(appId))
            { // application id were used to access app
                exApp = ApplicationHelper.GetByAppId(gConn, appId);
                // An existing application whose client type differs from the one requested is
                // rejected with a generic error rather than converted.
                if (exApp != null && exApp.IsNativeClient() != nativeApp)
                {
                    Trace.TraceError("Trace: Given application type (native = " + nativeApp + ") is not matched by registered application " + exApp?.appId);
                    throw new Exception(AzureAPIResources.AzureUnexpectedError);
                }
            }
            else // search application by display name
            {
                exApp = SearchAppByUri(gConn, crtSource, nativeApp);
            }

            // Reached when neither the id lookup nor the name search found anything; the new
            // object has no appId yet.
            if (exApp == null)
            {
                // create new TAB application
                exApp = new GraphAPI.Models.Application(crtSource.GetDisplayName(), nativeApp, crtSource.GetUniqueUri());
            }
            // for a new application Guid is empty
            if (string.IsNullOrEmpty(exApp.appId))
            {
                // The created object returned by Graph replaces the local one, and its ObjectId is
                // what the wait below polls.
                exApp = GraphObjectsHelper.Create(gConn, exApp);
                Trace.TraceInformation("Trace: Application " + exApp + " is created.");

                // Blocks until the new application can be read back, or throws after the retry
                // limit.
                WaitApplicationExists(gConn, exApp);
                Trace.TraceInformation("Trace: Application " + exApp + " is operational now.");
            }

            var sp = default(ServicePrincipal);
            // Fills sp through ref; the principal it produces is reused by both grant steps below.
            VerifyServicePrincipal(gConn, exApp, ref sp);

            // One Update call covers every property and permission change the checks made to
            // exApp.
            if (CheckPropsAndPermissions(gConn, exApp, nativeApp, crtSource))
            {
                GraphObjectsHelper.Update(gConn, exApp);
                Trace.TraceInformation("Trace: Application " + exApp + " is updated.");
            }
            else
            {
                Trace.TraceInformation("Trace: Application " + exApp + " update is skipped.");
            }

            // Delegated grants run for both client types, after the application update so the
            // required permissions are already declared.
            EnableMaDelegationPermissions(gConn, sp, crtSource);

            if (!nativeApp)
            {
                // Application role assignments are made only for web apps, matching
                // CheckPropsAndPermissions, which adds application permissions only for non-native
                // apps.
                EnableMaAppPermissionsForRequiredUsers(gConn, sp, crtSource);
            }

            Trace.TraceInformation("Trace: AzureAppInstaller.RequireApplicationVersion: Return verified application successfully.");
            return exApp;
        }

        // Enable application Role permissions defined in an app passed for selected user (only one for now).
        // ref: https://docs.microsoft.com/en-us/graph/api/serviceprincipal-post-approleassignedto?view=graph-rest-1.0
        private static void EnableMaAppPermissionsForRequiredUsers(IGraphApiConnection gConn, ServicePrincipal sp, IAzureApplicationCreationSource crtSource)
        {
            Trace.TraceInformation("Trace: EnableMaAppPermissionsForRequiredUsers.");

            // Existing assignments are read once before the loop and not reloaded while it adds
            // new ones.
            var assignments = ServicePrincipalHelper.GetServicePrincipalAppRoleAssignments(gConn, sp);

            foreach (var perm in crtSource.GetRequiredApplicationPermissions())
            {
                var spByAppId = ServicePrincipalHelper.GetByAppId(gConn, perm.Key);
                // Resolves the role id on the resource's own service principal, whose ObjectId is
                // also the resourceId of the assignment.
                var roleId = ServicePrincipalHelper.GetAppRolePermissionId(spByAppId, perm.Value);

                // An assignment matches only when both role id and resource id agree,
                // case-insensitively; SingleOrDefault throws if two existing assignments both
                // match.
                var assignment = assignments.SingleOrDefault<AppRoleAssignment>(role => (
                    // search assignment for role
                    string.Compare(role.id, roleId, StringComparison.OrdinalIgnoreCase) == 0 &&
                    // and resource(app) id
                    string.Compare(role.resourceId, spByAppId.ObjectId, StringComparison.OrdinalIgnoreCase) == 0
                ));

                if (assignment == null)
                {
                    // The new assignment keeps the role id in its id field, the same field the
                    // match above compares against roleId.
                    assignment = new AppRoleAssignment();
                    assignment.id = roleId;
                    assignment.resourceId = spByAppId.ObjectId;
                    assignment.resourceDisplayName = spByAppId.displayName;
                    assignment.principalDisplayName = sp.displayName;
                    assignment.principalId = sp.ObjectId;
                    assignment.principalType = sp.ObjectType;

                    ServicePrincipalHelper.UpdateServicePrincipalsRoleAssignment(
                        gConn,
                        sp,
                        assignment);
                }
            }

            Trace.TraceInformation("Trace: EnableMaAppPermissionsForRequiredUsers: Return verified service principal successfully.");
        }

        private static void EnableMaDelegationPermissions(IGraphApiConnection gConn, ServicePrincipal sp, IAzureApplicationCreationSource crtSource)
        {
            Trace.TraceInformation("Trace: AzureADApplicationInstaller.EnableMaDelegationPermissions.");

            // Existing grants of the principal are read once and reused for every required
            // delegated permission.
            var grants = ServicePrincipalHelper.GetServicePrincipalsDelegationGrants(gConn, sp);

            var savedPermissionKVP = new KeyValuePair<string, string>();
            foreach (var perm in crtSource.GetRequiredDelegatedPermissions())
            {
                savedPermissionKVP = perm;
                var spByAppId = ServicePrincipalHelper.GetByAppId(gConn, savedPermissionKVP.Key);
                // A resource named by the source that has no service principal in the tenant stops
                // the whole step.
                if (spByAppId == null)
                {
                    Trace.TraceError("Trace: AzureADApplicationInstaller.EnableMaDelegationPermissions. SP doesn't exist, Id: " + savedPermissionKVP.Key);
                    throw new Exception(AzureAPIResources.AzureUnexpectedError);
                }

                // If sp holds more than one grant for the same resource, the first one is used.
                // Grants are matched by resource only, so scopes for one resource share one grant.
                var permission = grants.FirstOrDefault(x => (
                    //search permissions for specified res(app) id
                    string.Compare(x.resourceId, spByAppId.ObjectId, StringComparison.OrdinalIgnoreCase) == 0));

                if (permission == null)
                {
                    permission = new OAuth2PermissionGrant();
                    permission.clientId = sp.ObjectId;
                    permission.scope = savedPermissionKVP.Value;
                    // AllPrincipals with a null principalId makes the grant apply tenant-wide,
                    // with scope holding just this permission.
                    permission.consentType = "AllPrincipals";
                    permission.principalId = null;
                    permission.resourceId = spByAppId.ObjectId;

                    ServicePrincipalHelper.UpdateServicePrincipalsDelegationGrants(gConn,
                        sp,
                        permission);
                }
                else
                {
                    // Tracks whether the existing grant was changed, so it is written back once
                    // and only when something differs.
                    var mismatched = false;
                    // A grant limited to one principal is widened to AllPrincipals, and its
                    // principalId is cleared to match.
                    if (permission.consentType != "AllPrincipals")
                    {
                        permission.consentType = "AllPrincipals";
                        permission.principalId = null;
                        mismatched = true;
                    }

                    // Scopes are compared as whole space-separated names. Missing scopes are added
                    // with a space, e.g. "A" plus "B" gives "A B".
                    if (string.IsNullOrEmpty(permission.scope) || !permission.scope.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Contains(savedPermissionKVP.Value))
                    {
                        permission.scope = (string.IsNullOrEmpty(permission.scope) ? string.Empty : (permission.scope + " "));
                        permission.scope += savedPermissionKVP.Value;

                        mismatched = true;
                    }

                    if (mismatched)
                    {
                        ServicePrincipalHelper.UpdateServicePrincipalsDelegationGrants(gConn,
                            sp,
                            permission);
                    }
                }
            }

            Trace.TraceInformation("Trace: AzureADApplicationInstaller.EnableMaDelegationPermissions: Return verified service principal successfully.");
        }

        /// <summary>
        /// Updates GraphAPI.Models.Application properties if needed (returns true if were updated).
        /// </summary>
        private static bool CheckApplicationProperties(GraphAPI.Models.Application app, IAzureApplicationCreationSource crtSource, bool nativeApp)
        {
            Trace.TraceInformation("Trace: CheckApplicationProperties.");
            var requireUpdate = false;
            // The comparison is ordinal and case-sensitive, so a name differing only in case, such
            // as "App" versus "app", is still overwritten.
            if (string.Compare(app.displayName, crtSource.GetDisplayName(), StringComparison.Ordinal) != 0)
            {
                app.displayName = crtSource.GetDisplayName();
                requireUpdate = true;
            }
            // Adds the source's unique URI when absent and leaves any other reply URLs in place.
            if (!app.replyUrls.Contains(crtSource.GetUniqueUri()))
            {
                app.replyUrls.Add(crtSource.GetUniqueUri());
                requireUpdate = true;
            }

            // Native applications keep whatever homepage they have.
            if (!nativeApp)
            {
                // WebApp should have homepage = sign-in-url
                var signOnUrl = crtSource.GetSignOnOrl();
                // An empty sign-on URL clears an existing homepage; otherwise the homepage is set
                // to the sign-on URL whenever the two differ.
                if (string.IsNullOrEmpty(signOnUrl))
                {
                    if (!string.IsNullOrEmpty(app.homepage))
                    {
                        app.homepage = null;
                        requireUpdate = true;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(app.homepage) || string.Compare(app.homepage, signOnUrl, StringComparison.Ordinal) != 0)
                    {
                        app.homepage = signOnUrl;
                        requireUpdate = true;
                    }
                }
            }
            Trace.TraceInformation("Trace: CheckApplicationProperties: Done.");

            return requireUpdate;
        }

        /// <summary>
        /// Adds required permissions to GraphAPI.Models.Application requiredResourceAccess if needed.
        /// Returns true if were added.
        /// </summary>
        private static bool CheckPermission(IGraphApiConnection gConn, GraphAPI.Models.Application app,
            IEnumerable<KeyValuePair<string, string>> permissions, bool delegationPermissions, bool setPermissions)
        {
            Trace.TraceInformation("Trace: CheckPermission.");

            var assignmentsChanged = false;
            if (permissions != null)
            {

                foreach (var perm in permissions)
                {
                    var permExtId = delegationPermissions
                        ? ServicePrincipalHelper.GetDelegatePermissionId(gConn, perm.Key, perm.Value)
                        : ServicePrincipalHelper.GetAppRolePermissionId(gConn, perm.Key, perm.Value);

                    // An unknown permission name is treated as a configuration error and stops the
                    // installer, instead of being reported as missing.
                    if (string.IsNullOrEmpty(permExtId))
                    {
                        Trace.TraceError($"Trace: CheckPermission. Error: Permission {perm.Key} with value {perm.Value} didn't exist!");
                        throw new Exception(AzureAPIResources.AzureUnexpectedError);
                    }

                    var hasPermission = ApplicationHelper.CheckRequiredApplicationPermission(app, perm.Key, permExtId,
                        !delegationPermissions);
                    if (!hasPermission)
                    {
                        // With setPermissions false, the method only detects missing permissions
                        // and leaves the application untouched.
                        if (setPermissions)
                        {
                            ApplicationHelper.AddRequiredApplicationPermission(app, perm.Key, permExtId,
                                !delegationPermissions);
                        }

                        assignmentsChanged = true;
                    }
                }
            }

            Trace.TraceInformation("Trace: CheckPermission: Done.");

            return assignmentsChanged;
        }

        // sometimes application might not be available immediately
        private static void WaitApplicationExists(IGraphApiConnection gConn, GraphAPI.Models.Application app)
        {
            // About ten minutes in total, since i counts seconds and grows by wait after each
            // failed read.
            const int retry = 600; // seconds
            const int wait = 1; // seconds

            int i = 0;
            // i is declared outside the loop so the timeout test below can see how far the polling
            // got.
            for (; i < retry; i += wait)
            {
                try
                {
                    // Any exception from the read counts as not yet available; a read that does
                    // not throw ends the polling.
                    GraphObjectsHelper.GetByObjectId<GraphAPI.Models.Application>(gConn, app.ObjectId);
                }
                catch (Exception)
                {
                    Thread.Sleep(wait * 1000);
                    continue;
                }
                break;
            }

            // A successful read breaks out with i below retry, for example i = 2 on the third
            // attempt; only when every attempt failed does i reach 600 and this throws.
            if (i >= retry)
            {
                Trace.TraceError("Trace: WaitApplicationExists: Application with id = " + app?.appId + " didn't become readable in time.");
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }
        }

        private static void VerifyServicePrincipal(GraphApiConnection gConn, GraphAPI.Models.Application app, ref ServicePrincipal sp)
        {
            Trace.TraceInformation("Trace: VerifyServicePrincipal.");
            // Looks up the principal by appId; an existing one is used as found, and none of its
            // fields are changed.
            sp = ServicePrincipalHelper.GetByAppId(gConn, app.appId);
            if (sp == null)
            {
                Trace.TraceInformation("Trace: Required ServicePrincipal isn't found - creating new one.");
                sp = new ServicePrincipal();
                sp.accountEnabled = true;
                sp.appId = app.appId;
                sp.homepage = app.homepage;
                // The new principal is tagged as an integrated app and lists its own appId among
                // its servicePrincipalNames.
                sp.tags.Add("WindowsAzureActiveDirectoryIntegratedApp");
                if (sp.servicePrincipalNames == null)
                {
                    sp.servicePrincipalNames = new List<string>();
                }
                sp.servicePrincipalNames.Add(app.appId);

                // The created object returned by Graph replaces the local one, so its ObjectId is
                // set when the membership steps below use it.
                sp = GraphObjectsHelper.Create(gConn, sp);
                Trace.TraceInformation("Trace: New Service Principal is created, id: " + sp?.ObjectId + ", appId: " + sp.appId);
            }

            // Directory Readers membership lets the service principal read directory resources of the tenant
            var memberOf = GraphObjectsHelper.GetMemberOf(gConn, sp);
            // Only logs the memberships. A null memberOf is treated as no memberships below.
            if (memberOf != null)
            {
                foreach (var dirObj in memberOf)
                {
                    Trace.TraceInformation("Trace: Service principal's MemberOf = " + dirObj?.ObjectId);
                }
            }
            var globalReader = DirectoryRolesHelper.VerifyDirectoryReadersRoleExists(gConn);
            // Membership is matched by comparing each directory object's ObjectIdInternal with the
            // role's ObjectId, ignoring case; a null result or no match adds the principal to the
            // role.
            if (memberOf == null || memberOf.FirstOrDefault(dirObj => string.Compare(dirObj.ObjectIdInternal, globalReader.ObjectId, StringComparison.OrdinalIgnoreCase) == 0) == null)
            {
                Trace.TraceInformation("Trace: Add ServicePrincipal's to Directory Readers Role with Id: " + globalReader.ObjectId);
                DirectoryRolesHelper.AddRoleMember(
                    gConn,
                    globalReader,
                    sp.ObjectId);
            }

            Trace.TraceInformation("Trace: VerifyServicePrincipal: Return verified service principal successfully.");
        }
    }
}
