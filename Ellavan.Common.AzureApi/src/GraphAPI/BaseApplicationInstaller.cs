/*
 * Brings a directory application, as described by an IApplicationMetadata source, into the
 * required state through Graph API calls. InstallAndUpdate finds or creates the application object
 * and waits until it can be read back. VerifyAndUpdate then runs the check methods, which edit the
 * in-memory Application and report whether they changed it, so a single Update is sent for all
 * changes. Afterwards the service principal for the appId is found or created, added to the
 * directory readers role, and given the delegated permission grants the source requires. Derived
 * classes can override the virtual Check methods to add or replace steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.AzureApi.Resources;
using Ellavan.Common.AzureApi.GraphApi.Models;
using Application=Ellavan.Common.AzureApi.GraphAPI.Models.Application;

namespace Ellavan.Common.AzureApi.GraphApi
{
    public abstract partial class BaseApplicationInstaller : IApplicationInstaller
    {
        /// <summary>
        /// An existing application found by the source's URI is reused; otherwise a new one is
        /// built from the source.
        /// </summary>
        public virtual Application InstallAndUpdate(GraphApiConnection gConn, IApplicationMetadata crtSource)
        {
            Trace.TraceInformation("START: Application Installation");

            Application app = SearchAppByUri(gConn, crtSource);
            if (app == null)
            {
                app = CreateApplication(crtSource);
            }
            // An empty appId is treated as an object not yet stored, so it is created. The
            // returned object replaces the local one and supplies the ids used by later steps.
            if (string.IsNullOrEmpty(app.appId))
            {
                //new
                app = Helpers.GraphObjectsHelper.Create<Application>(gConn, app);
                Trace.TraceInformation("> INSTALL: Application object {0} created successfully", app);
                // Blocks until the new object can be read back by ObjectId, before it is updated
                // or linked to a service principal.
                VerifyObjectCreationWait(gConn, app);
                Trace.TraceInformation("> INSTALL: Application object {0} creation data replication has been finished successfully", app);
            }

            VerifyAndUpdate(gConn, app, crtSource);
            return app;
        }

        /// <summary>
        /// Check methods change app in memory and return true when they did. The results are OR-ed,
        /// so one Update call covers every change. The service principal step runs after that,
        /// whether or not an update was sent.
        /// </summary>
        public virtual void VerifyAndUpdate(GraphApiConnection gConn, Application app, IApplicationMetadata crtSource)
        {
            // common configuration
            bool appChanged = CheckApplicationConfiguration(gConn, app, crtSource);

            // The check runs first and its result is OR-ed afterwards, so it still runs when the
            // earlier checks already found a change.
            appChanged = CheckAuthorizationMethods(gConn, app, crtSource) || appChanged;

            if (appChanged)
            {
                Helpers.GraphObjectsHelper.Update<Application>(gConn, app);
                Trace.TraceInformation("> INSTALL: Application object {0} updated successfully (AppChanged: {1})", app,
                    appChanged);
            }
            else
            {
                Trace.TraceInformation("> INSTALL: Application object {0} has not been updated (AppChanged: {1})", app,
                    appChanged);
            }

            CheckServicePrincipalConfiguration(gConn, app, crtSource);

            Trace.TraceInformation("END: Application Installation");
        }

        /// <summary>
        /// Polls up to 600 times and sleeps one second after each failed read, so giving up takes
        /// at least about ten minutes plus the time of the reads. Any exception from the read
        /// counts as not yet replicated, and the first successful read returns at once.
        /// </summary>
        private static void VerifyObjectCreationWait(IGraphApiConnection gConn, Application app)
        {
            const int waitTimeSeconds = 600;
            const int waitIntervalSeconds = 1;

            for (var waitedSeconds = 0; waitedSeconds < waitTimeSeconds; waitedSeconds += waitIntervalSeconds)
            {
                try
                {
                    Helpers.GraphObjectsHelper.GetByObjectId<Application>(gConn, app.ObjectId);
                    return; //check successfull
                }
                catch (Exception)
                {
                    Thread.Sleep(waitIntervalSeconds*1000);
                }
            }

            // Reached only when every read failed; the error is logged and a generic exception
            // carrying the resource message is thrown.
            Trace.TraceError("The Application creation skipped, the object is not replicated on the instance. Object Id:" + app?.appId);
            throw new Exception(AzureAPIResources.AzureUnexpectedError);
        }

        /// <summary>
        /// The principal found or created by CheckServicePrincipal is passed on, so grants are
        /// checked against that same object.
        /// </summary>
        protected virtual void CheckServicePrincipalConfiguration(GraphApiConnection gConn, Application app,
            IApplicationMetadata crtSource)
        {
            ServicePrincipal svc = null;
            CheckServicePrincipal(gConn, app, out svc);
            CheckServicePrincipalPermissions(gConn, svc, crtSource);
        }

        /// <summary>
        /// Checks only the delegation grants; derived classes can override this to add other
        /// permission checks.
        /// </summary>
        protected virtual void CheckServicePrincipalPermissions(GraphApiConnection gConn, ServicePrincipal svc,
            IApplicationMetadata crtSource)
        {
            CheckServicePrincipalDelegations(gConn, svc, crtSource);
        }
       
        /// <summary>
        /// Makes sure the application has a service principal, creating one when the lookup by
        /// appId finds none, and that it belongs to the directory readers role. The principal found
        /// or created is returned through svc.
        /// </summary>
        private static void CheckServicePrincipal(GraphApiConnection gConn, Application app, out ServicePrincipal svc)
        {
            Trace.TraceInformation("START: Application/Service Principal link");

            svc = Helpers.ServicePrincipalHelper.GetByAppId(gConn, app.appId);
            if (svc == null)
            {
                Trace.TraceInformation("> VERIFY: Service Principal object not found, creating ... ");

                //create
                svc = new ServicePrincipal
                {
                    accountEnabled = true,
                    appId = app.appId,
                    homepage = app.homepage
                };
                svc.tags.Add(Helpers.ServicePrincipalHelper.SPN_TAG2);
                // The list is created only when it is null, so an existing list keeps its entries.
                if (svc.servicePrincipalNames == null)
                {
                    svc.servicePrincipalNames = new List<string>();
                }
                svc.servicePrincipalNames.Add(app.appId);
                // The object returned by the server replaces the local one, so its ObjectId is
                // available for the role membership below.
                svc = Helpers.GraphObjectsHelper.Create<ServicePrincipal>(gConn, svc);
                Trace.TraceInformation("> VERIFY: Service Principal object {0} has been successfully created for ApplicationId {1}", svc?.ObjectId, svc.appId);
            }

            // Memberships are read for both found and new principals; here they are only traced,
            // and the role check below uses them.
            var members = Helpers.GraphObjectsHelper.GetMemberOf<ServicePrincipal>(gConn, svc);
            if (members != null)
            {
                foreach (var u in members)
                {
                    Trace.TraceInformation("> VERIFY: Service Principal object {0} is the member of the following role:",
                        u?.ObjectId);
                }
            }

            // The role's ObjectId is the value that the principal's memberships are matched
            // against.
            var dr = Helpers.DirectoryRolesHelper.VerifyDirectoryReadersRoleExists(gConn);
            // A null members list counts as no membership. Role ids are compared
            // case-insensitively.
            var m = members?.FirstOrDefault(u => string.Compare(u.ObjectIdInternal, dr.ObjectId, StringComparison.OrdinalIgnoreCase) == 0);
            // The principal is added only when no membership matched, so repeated runs do not add
            // it twice.
            if (m == null)
            {
                Trace.TraceInformation("> VERIFY: Service Principal object is not the member of '{0}' role, adding ...",
                    dr.ObjectId);
                //add service principal as a member
                Helpers.DirectoryRolesHelper.AddRoleMember(gConn, dr, svc.ObjectId);
            }

            Trace.TraceInformation("END: Application/Service Principal link");
        }

        /// <summary>
        /// Ensures the principal has a grant for each resource named in the source's delegated
        /// permissions, consented for all principals and holding at least the required scopes.
        /// Grants are only created or widened: scopes already granted, and grants for resources not
        /// in the source, are left as they are.
        /// </summary>
        private static void CheckServicePrincipalDelegations(IGraphApiConnection gConn, ServicePrincipal svc,
            IAzureApplicationCreationSource crtSource)
        {
            Trace.TraceInformation("START: Check Service Principal delegations ");
            
            var svcDelegations = Helpers.ServicePrincipalHelper.GetServicePrincipalsDelegationGrants(gConn, svc);

            // Groups the source pairs by resource app id and joins their permission names with
            // spaces. For example, (A, read), (A, write), (B, x) gives A => "read write" and B =>
            // "x", so each resource is handled once.
            var sourceDelegations = crtSource.GetRequiredDelegatedPermissions()
                .ToLookup(kvp => kvp.Key, kvp => kvp)
                .ToDictionary(
                    add => add.Key, 
                    add => string.Join(" ", add.Select(kvp => kvp.Value).ToArray()));//API => Grant permissions

            foreach (var kv in sourceDelegations)
            {
                // A grant refers to the resource's service principal ObjectId, so that principal
                // must be found by app id. If it is missing, the whole run stops with an
                // exception.
                var resource = Helpers.ServicePrincipalHelper.GetByAppId(gConn, kv.Key);
                if (resource == null)
                {
                    Trace.TraceError("The many reasons for this issue. Most like Azure Graph API service degradation." +
                                     kv.Key);
                    throw new Exception(AzureAPIResources.AzureUnexpectedError);
                }

                // If more than one grant already exists for the same resource, the first one is
                // used.
                OAuth2PermissionGrant g = svcDelegations.FirstOrDefault(di => string.Compare(di.resourceId, resource.ObjectId, StringComparison.OrdinalIgnoreCase) == 0);

                // A new grant is consented for all principals, so principalId is left null.
                if (g == null)
                {
                    //create 
                    g = new OAuth2PermissionGrant
                    {
                        clientId = svc.ObjectId,
                        scope = kv.Value,
                        consentType = Helpers.ServicePrincipalHelper.AllPrincipals,
                        principalId = null,
                        resourceId = resource.ObjectId
                    };

                    Helpers.ServicePrincipalHelper.UpdateServicePrincipalsDelegationGrants(gConn, svc, g);
                }
                else
                {
                    //verify
                    var recordChanged = false;
                    // A grant with any other consent type is switched to all principals and its
                    // principalId is cleared, matching how new grants are created.
                    if (g.consentType != Helpers.ServicePrincipalHelper.AllPrincipals)
                    {
                        g.consentType = Helpers.ServicePrincipalHelper.AllPrincipals;
                        g.principalId = null;
                        recordChanged = true;
                    }
                    // Scopes are compared as whole space-separated names, and only the missing
                    // ones are appended, e.g. "y" with "x y" required becomes "y x".
                    var granted = (g.scope ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var missing = kv.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(s => !granted.Contains(s)).ToArray();
                    if (missing.Length > 0)
                    {
                        // A separating space is added only when scopes already exist, so an empty
                        // or null scope does not start with a space.
                        g.scope = string.IsNullOrEmpty(g.scope) ? string.Empty : g.scope+" ";
                        g.scope += string.Join(" ", missing);
                        recordChanged = true;
                    }
                    // The grant is written back only when something changed, so a grant already in
                    // the required state costs no request.
                    if (recordChanged)
                    {
                        Helpers.ServicePrincipalHelper.UpdateServicePrincipalsDelegationGrants(gConn, svc, g);
                    }
                }
            }
            Trace.TraceInformation("END: Check Service Principal delegations ");
        }

        /// <summary>
        /// The function should check attributes of application that are specific for derived classes
        /// Implementation of the method is not required, but it is recommended to check that the current Application object
        /// correctly represents business entity behind it.
        /// </summary>
        /// <param name="app">graph API application object</param>
        /// <returns>true - if check passes</returns>
        protected virtual bool CheckApplication(Application app)
        {
            return true;
        }

        /// <summary>
        /// This method calls different methods for verifying application API permissions, application properties and the application service principal.
        ///Implementation of the method is not required. Please use required CheckXXX methods if something needs to be checked
        /// </summary>
        /// <param name="gConn">connection</param>
        /// <param name="app">graph API application object</param>
        protected virtual bool CheckApplicationConfiguration(GraphApiConnection gConn, Application app,
            IApplicationMetadata crtSource)
        {
            // Each check runs before its result is OR-ed in, so all of them run even after one has
            // reported a change.
            var appChanged = CheckPermissions(gConn, app, crtSource);
            appChanged = CheckProperties(app, crtSource) || appChanged;
            // An application without a service principal is reported as changed, which forces the
            // Update in VerifyAndUpdate.
            appChanged = !IsValidApplication(gConn, app) || appChanged;
            return appChanged;
        }

        /// <summary>
        /// Only adds what is missing. The display name is replaced when it differs by ordinal
        /// comparison, and the unique URI is appended to the reply URLs while the other reply URLs
        /// stay.
        /// </summary>
        protected virtual bool CheckProperties(Application app, IApplicationMetadata crtSource)
        {
            Trace.TraceInformation("START: Check ADT Application properties");
            bool appChanged = false;

            if (string.Compare(app.displayName, crtSource.GetDisplayName(), StringComparison.Ordinal) != 0)
            {
                app.displayName = crtSource.GetDisplayName();
                appChanged = true;
            }

            if (!app.replyUrls.Contains(crtSource.GetUniqueUri()))
            {
                app.replyUrls.Add(crtSource.GetUniqueUri());
                appChanged = true;
            }
            Trace.TraceInformation("END: Check ADT Application properties");
            return appChanged;
        }

        /// <summary>
        /// Checks delegated permissions and lets VerifyPermissions add any missing ones to app.
        /// </summary>
        protected virtual bool CheckPermissions(GraphApiConnection gConn, Application app,
            IApplicationMetadata crtSource)
        {
            //check Application API permissions
            return VerifyPermissions(gConn, app, crtSource.GetRequiredDelegatedPermissions(), true, true);
        }

        protected virtual bool CheckAuthorizationMethods(GraphApiConnection connection, Application app,
            IApplicationMetadata source)
        {
            // A null list of managers means there is no authorization method to check, so no
            // change is reported.
            var authorizationManagers = source.GetAuthorizationManagers();
            if (authorizationManagers == null)
                return false;
            var res = false;
            foreach (var am in authorizationManagers)
            {
                // Each manager is verified first, so a change reported by an earlier one never
                // skips the managers after it.
                res = am.Verify(connection, app) || res;
            }
            return res;
        }
        
        /// <summary>
        /// Each pair names a resource and a permission. The permission's id is looked up as a
        /// delegated permission or as an app role, and app is checked for it. When UpdateAppObject
        /// is false, the return value still reports missing permissions but app is left unchanged.
        /// </summary>
        protected bool VerifyPermissions(IGraphApiConnection gConn, Application app, IEnumerable<KeyValuePair<string, string>> permissions, bool delegated, bool UpdateAppObject)
        {
            Trace.TraceInformation("START: Id Verification");

            bool appChanged = false;

            if (permissions != null)
            {
                foreach (var kv in permissions)
                {
                    var permission_Id = delegated
                    ? Helpers.ServicePrincipalHelper.GetDelegatePermissionId(gConn, kv.Key, kv.Value)
                    : Helpers.ServicePrincipalHelper.GetAppRolePermissionId(gConn, kv.Key, kv.Value);

                    // A permission name that cannot be resolved stops the installation with an
                    // exception instead of being skipped.
                    if (string.IsNullOrEmpty(permission_Id))
                    {
                        Trace.TraceError(String.Format("The many reasons for this issue. Most like Azure Graph API service degradation.Resource GUID:'{0}' Permission:'{1}'", kv.Key, kv.Value));
                        throw new Exception(AzureAPIResources.AzureUnexpectedError);
                    }

                    // The last argument is true for app role permissions and false for delegated
                    // ones.
                    if (!Helpers.ApplicationHelper.CheckRequiredApplicationPermission(app, kv.Key, permission_Id, !delegated))
                    {
                        if (UpdateAppObject)
                        {
                            Helpers.ApplicationHelper.AddRequiredApplicationPermission(app, kv.Key, permission_Id, !delegated);
                        }

                        appChanged = true;
                    }
                }
            }

            Trace.TraceInformation("END: Id Verification");

            return appChanged;
        }

        /// <summary>
        /// Counts an application as valid when a service principal with its appId exists.
        /// </summary>
        public static bool IsValidApplication(IGraphApiConnection gConn, Application app)
        {
            return Helpers.ServicePrincipalHelper.GetByAppId(gConn, app.appId) != null;
        }
    }
}
