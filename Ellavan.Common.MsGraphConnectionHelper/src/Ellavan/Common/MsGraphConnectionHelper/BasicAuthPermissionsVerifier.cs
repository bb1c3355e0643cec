/*
 * Adds a given set of API permissions and directory roles to an Azure AD application and its
 * service principal, and removes deprecated permissions from both. Verify first resolves each
 * Permission's Id, display name and resource service principal id through Graph, writing them into
 * the list entries in place, and throws if any cannot be resolved. It then runs two passes inside
 * SynchronizationHelper.SynchronousRun, under a wait handle name built from a fixed id and the app
 * id. The application pass edits the registration's required permissions and saves them with one
 * update. The service principal pass handles role membership, delegated grants and app role
 * assignments, adding required entries before removing deprecated ones; removal errors are logged
 * and skipped, while errors while adding propagate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.MicrosoftGraph.Models;
using Ellavan.Common.MicrosoftGraph.MsGraphDataModel;
using Ellavan.Common.MicrosoftGraph.ObjectsApi;
using Ellavan.Common.MicrosoftGraph.Permissions;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    public class BasicAuthPermissionsVerifier : IApplicationRequirementVerifier
    {
        /// <summary>
        /// Joined with the app id in Verify to form the wait handle name, so each app id gets its
        /// own handle name.
        /// </summary>
        readonly static string ConnectionObjectId = "c12c7b4b-3ab8-47ff-8930-e75859a678b7";
        private List<Permission> _requiredPermissions;
        private List<Permission> _deprecatedPermissions;
        private List<string> _requiredRoles;

        public List<Permission> RequiredPermissions
        {
            get => _requiredPermissions;
            private set => _requiredPermissions = value;
        }

        public List<Permission> DeprecatedPermissions
        {
            get => _deprecatedPermissions;
            private set => _deprecatedPermissions = value;
        }

        public List<string> RequiredRoles
        {
            get => _requiredRoles;
            private set => _requiredRoles = value;
        }

        /// <summary>
        /// requiredPermissions and requiredRoles are stored as given and must not be null, because
        /// Verify enumerates both; a null deprecated list becomes an empty one so later loops and
        /// Where calls need no null checks.
        /// </summary>
        public BasicAuthPermissionsVerifier(
            List<Permission> requiredPermissions,
            List<string> requiredRoles,
            List<Permission> deprecatedPermissions = null
                )
        {
            RequiredPermissions = requiredPermissions;
            RequiredRoles = requiredRoles;
            DeprecatedPermissions = deprecatedPermissions;
            if (DeprecatedPermissions == null)
            {
                DeprecatedPermissions = new List<Permission>();
            }
        }

        /// <summary>
        /// The Permission objects in the lists are changed in place here, so a caller that still
        /// holds those lists sees the resolved ids after the call.
        /// </summary>
        public void Verify(IGraphApiConnection connection, string appId)
        {
            // Resolution must come first: ManageAppPermissions and the grant and assignment
            // lookups match on Id and ResourceSvcId, which are set only here; a failed lookup
            // throws before any Graph object is changed.
            RequiredPermissions = UpdateResourcePermissions(connection, RequiredPermissions);
            DeprecatedPermissions = UpdateResourcePermissions(connection, DeprecatedPermissions);
            // Only the two update passes run inside the wait handle; the id resolution above runs
            // outside it.
            SynchronizationHelper.SynchronousRun(
                () =>
                {
                    this.ManageAppPermissions(connection, appId, this.RequiredPermissions, DeprecatedPermissions);
                    this.MangeObjectPermissions(connection, appId, this.RequiredPermissions, DeprecatedPermissions);
                },
                SynchronizationHelper.CreateGlobalWaitHandleName(ConnectionObjectId + "." + appId));
        }


        /// <summary>
        /// Builds two lists against the registration as it is now: required permissions it lacks,
        /// and deprecated permissions it still has. Both lists go to a single update call, so an
        /// application that is already correct causes no write.
        /// </summary>
        private void ManageAppPermissions(
            IGraphApiConnection connection,
            string appId,
            List<Permission> requiredPermissions,
            List<Permission> deprecatedPermissions)
        {
            var application = MsGraphApplicationHelper.GetApplication(connection, appId);
            // Without a registration nothing can be changed, so the method throws and the service
            // principal pass in Verify never runs.
            if (application == null)
            {
                Trace.TraceWarning("Bulk Update Login App is not registered. Probably it's case of firstcreation.");
                throw new Exception("Connection attemption is failed. Please contact your supportadministrator."); ;
            }
            List<Permission> requiredAddPermissions = new List<Permission>();
            // CheckRequiredPermission is true when the registration already lists the permission;
            // only the ones reported missing are queued for adding.
            foreach (var permission in RequiredPermissions)
            {
                if (!MsGraphApplicationHelper.CheckRequiredPermission(application, permission))
                {
                    requiredAddPermissions.Add(permission);
                }
            }
            List<Permission> requiredRemovePermissions = new List<Permission>();
            // The same check with the opposite outcome: a deprecated permission is queued for
            // removal only when the registration still lists it.
            foreach (var permission in deprecatedPermissions)
            {
                if (MsGraphApplicationHelper.CheckRequiredPermission(application, permission))
                {
                    requiredRemovePermissions.Add(permission);
                }
            }

            UpdateAppPermissionsConfiguration(connection, application, requiredAddPermissions, requiredRemovePermissions);
        }

        /// <summary>
        /// For each entry, asks the resource's service principal for the permission id matching
        /// Code and Type; the two out values become ResourceDisplayName and ResourceSvcId, and the
        /// same list instance is returned.
        /// </summary>
        private List<Permission> UpdateResourcePermissions(
            IGraphApiConnection connection,
            List<Permission> resourcePermissions)
        {
            string permissionType, svcId;
            foreach (var permission in resourcePermissions)
            {
                // permissionType and svcId are shared across iterations, but each entry copies
                // them before the next call replaces them.
                permission.Id = MsGraphServicePrincipalHelper.GetResourcePermissionId(connection, permission.ResourceId, permission.Code, permission.Type, out permissionType, out svcId);
                permission.ResourceDisplayName = permissionType;
                permission.ResourceSvcId = svcId;
                this.ValidatePermissionId(permission);
            }

            return resourcePermissions;
        }

        /// <summary>
        /// An empty or null Id means Code was not found on the resource, so the error is traced
        /// with its raw ResourceId and Code and a readable AzureApplicationException is thrown.
        /// </summary>
        private void ValidatePermissionId(Permission permission)
        {
            if (string.IsNullOrEmpty(permission.Id))
            {
                string message = string.Format(MessageCatalog.ResourcePermissionNotFound, MsGraphServicePrincipalHelper.GetServicePrincipalName(permission.ResourceId), permission.Code);
                string details = "ResourceId: " + permission.ResourceId + ", Code: " + permission.Code;
                Trace.TraceError(details);

                throw new AzureApplicationException(message);
            }
        }

        /// <summary>
        /// Changes the in-memory application object first, then writes it back with one Update
        /// call.
        /// </summary>
        private void UpdateAppPermissionsConfiguration(
            IGraphApiConnection connection,
            MsGraphApplication application,
            List<Permission> requiredAddPermissions,
            List<Permission> requiredRemovePermissions)
        {
            // Nothing to add or remove means no Update request is sent.
            if (requiredAddPermissions.Count == 0 && requiredRemovePermissions.Count == 0)
            {
                return;
            }

            foreach (var requiredAddPermission in requiredAddPermissions)
            {
                MsGraphApplicationHelper.AddRequiredPermissionToApplication(application, requiredAddPermission);
            }

            // Each removal is attempted on its own; a failure is logged and the loop goes on, so
            // the Update below still saves the additions and the other removals.
            foreach (var requiredRemovePermission in requiredRemovePermissions)
            {
                try
                {
                    MsGraphApplicationHelper.RemovePermissionFromApplication(application, requiredRemovePermission);
                }
                catch (Exception e)
                {
                    Trace.TraceError("Is failed to remove deprecated permission: " + requiredRemovePermission.Code +
                                     ", Resource: " + requiredRemovePermission.ResourceDisplayName + ", " +
                                     "ResourceId: " + requiredRemovePermission.Id + ", " +
                                     "ResourceSvcObjectId: ");
                    Trace.TraceError(string.Format(Labels.CanNotUpdateAzureApp, e));
                }
            }

            // The single write of the registration, covering every add and remove made above.
            MsGraphObjectsApi<MsGraphApplication> service = new MsGraphObjectsApi<MsGraphApplication>();
            service.Update(connection, application);
        }


        /// <summary>
        /// Works on the service principal in a fixed order: roles, then delegated grants, then
        /// application role assignments. Each permission list is split by Type, so a permission of
        /// any other type is ignored here.
        /// </summary>
        private void MangeObjectPermissions(IGraphApiConnection connection, string appId, List<Permission> requiredPermissions, List<Permission> deprecatedPermissions)
        {
            Trace.TraceInformation(Labels.UpdateAzureAppServicePrincipalPermissions);

            // A missing service principal is created with only AppId set, and the object returned
            // by Create replaces the local one, so its ObjectId can be used as the grant client
            // and the role member.
            MsGraphServicePrincipal application = MsGraphServicePrincipalHelper.GetServicePrincipalByAppId(connection, appId);
            if (application == null)
            {
                Trace.TraceInformation("Cannot find AzureAD Service Principal by AppId: " + appId);

                application = new MsGraphServicePrincipal();
                application.AppId = appId;
                application = new MsGraphObjectsApi<MsGraphServicePrincipal>().Create(connection, application);
                Trace.TraceInformation("Created new AzureAD Service Principal: " + application?.ObjectId + ", AppId: " + application.AppId);
            }

            //Manage membership in directory roles
            ManageRoleMembership(connection, application, RequiredRoles);

            //Apply delegation level permissions
            var requiredDelPermissions = requiredPermissions.Where(p => p.Type == PermissionType.Delegation);
            // Deprecated delegated grants are removed after required ones are applied; a
            // deprecated permission on the same resource as a required one therefore takes only
            // its own scope off the grant just written.
            ApplyDelegationLevelPermissions(connection, application, requiredDelPermissions);
            var deprecatedDelPermissions = deprecatedPermissions.Where(p => p.Type == PermissionType.Delegation);
            ResetDelegationLevelPermissions(connection, application, deprecatedDelPermissions);

            //Apply application level permissions
            var requiredAppPermissions = requiredPermissions.Where(p => p.Type == PermissionType.Application);
            ApplyApplicationLevelPermissions(connection, application, requiredAppPermissions);
            var deprecatedAppPermissions = deprecatedPermissions.Where(p => p.Type == PermissionType.Application);
            ResetApplicationLevelPermissions(connection, application, deprecatedAppPermissions);
            Trace.TraceInformation(Labels.CompletedAzureAppServicePrincipalPermissions);
        }

        /// <summary>
        /// Adds the service principal to each named directory role it is not yet a member of; an
        /// empty role list returns before any Graph call.
        /// </summary>
        private void ManageRoleMembership(IGraphApiConnection connection, MsGraphServicePrincipal application, IEnumerable<string> requiredRoles)
        {
            if (!requiredRoles.Any())
                return;

            // Memberships are read once; each role is looked up by name and skipped when its
            // ObjectId, compared ignoring case, is already among them.
            IEnumerable<MsGraphObject> assignedRoles = MsGraphObjectsHelper.GetMemberOf(connection, application);
            foreach (string roleName in requiredRoles)
            {
                //lookup role object by name
                var role = Ellavan.Common.MicrosoftGraph.MsGraphRoleManager.GetDirectoryRole(connection, roleName);

                //test role assignment
                if (assignedRoles.Any(r => r.ObjectId.Equals(role.ObjectId, StringComparison.OrdinalIgnoreCase)))
                    continue;

                //add role member
                Trace.TraceInformation("Adding role sp = " + role.ObjectId);
                Ellavan.Common.MicrosoftGraph.MsGraphRoleManager.AddRoleMember(connection, role, application);
            }
        }

        /// <summary>
        /// Makes sure every required delegated permission appears as a scope on a tenant-wide grant
        /// for its resource. The current grants are fetched once, and each permission either
        /// creates a grant or extends the existing one.
        /// </summary>
        private void ApplyDelegationLevelPermissions(
            IGraphApiConnection connection,
            MsGraphServicePrincipal application,
            IEnumerable<Permission> requiredPermissions)
        {
            if (!requiredPermissions.Any())
            {
                return;
            }

            Trace.TraceInformation(Labels.ApplyDelegationPermissionsToAzureAzureApp);
            IEnumerable<MsGraphOAuth2PermissionGrant> delegationGrants = MsGraphServicePrincipalHelper.GetServicePrincipalsDelegationGrants(connection, application);
            foreach (var requiredPermission in requiredPermissions)
            {
                // One grant per resource is expected: SingleOrDefault throws
                // InvalidOperationException when two grants share a ResourceId, and that exception
                // ends the whole pass.
                var currentGrant = delegationGrants.SingleOrDefault(g => string.Compare(g.ResourceId, requiredPermission.ResourceSvcId, StringComparison.OrdinalIgnoreCase) == 0);
                if (currentGrant == null)
                {
                    // A new grant uses consent type AllPrincipals with no principal, the Graph
                    // form of a consent that covers every user, and holds only this permission's
                    // code as its scope.
                    currentGrant = new MsGraphOAuth2PermissionGrant();
                    currentGrant.ClientId = application.ObjectId;
                    currentGrant.Scope = requiredPermission.Code;
                    currentGrant.ConsentType = "AllPrincipals";//range everyone;
                    currentGrant.PrincipalId = null;
                    currentGrant.ResourceId = requiredPermission.ResourceSvcId;
                    MsGraphServicePrincipalHelper.UpdateServicePrincipalsDelegationGrants(connection, application, currentGrant);
                }
                else
                {
                    bool changed = false;
                    // An existing grant made for a single user is turned into an all-users grant
                    // by setting the consent type and clearing PrincipalId.
                    if (currentGrant.ConsentType != "AllPrincipals")
                    {
                        currentGrant.ConsentType = "AllPrincipals";//range everyone
                        currentGrant.PrincipalId = null;
                        changed = true;
                    }

                    // Token test: the required code counts as granted only when it is one of the
                    // space-separated scopes already present.
                    if (string.IsNullOrEmpty(currentGrant.Scope) || !currentGrant.Scope.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Contains(requiredPermission.Code))
                    {
                        // Appends with one space between scopes: a scope of "User.Read" plus code
                        // "Mail.Send" becomes "User.Read Mail.Send", and an empty scope becomes
                        // just "Mail.Send".
                        currentGrant.Scope = string.IsNullOrEmpty(currentGrant.Scope) ? string.Empty : (currentGrant.Scope + " ");
                        currentGrant.Scope += requiredPermission.Code;
                        changed = true;
                    }

                    // The grant is written back only when the consent type or the scope changed,
                    // so a grant that is already correct causes no request.
                    if (changed)
                    {
                        MsGraphServicePrincipalHelper.UpdateServicePrincipalsDelegationGrants(connection, application, currentGrant);
                    }
                }
            }
            Trace.TraceInformation(Labels.ApplyingDelegationPermissionsCompleted);
        }

        /// <summary>
        /// Takes each deprecated delegated code off the grant for its resource. Grants are read
        /// once, and each permission is handled in its own try block so that one failure does not
        /// stop the others.
        /// </summary>
        private void ResetDelegationLevelPermissions(
            IGraphApiConnection connection,
            MsGraphServicePrincipal application,
            IEnumerable<Permission> requiredPermissions)
        {
            if (!requiredPermissions.Any())
            {
                return;
            }

            Trace.TraceInformation(Labels.RemovingDeprecatedDelegationPermissionsFromAzureApp);

            IEnumerable<MsGraphOAuth2PermissionGrant> endDelegationGrants = MsGraphServicePrincipalHelper.GetServicePrincipalsDelegationGrants(connection, application);
            foreach (var deprecatedPermission in requiredPermissions)
            {
                try
                {
                    // Only the deprecated code is taken off the grant for the resource; the grant
                    // is deleted when no other scope remains on it.
                    MsGraphOAuth2PermissionGrant currentGrant = endDelegationGrants.SingleOrDefault(g => string.Compare(g.ResourceId, deprecatedPermission.ResourceSvcId, StringComparison.OrdinalIgnoreCase) == 0);
                    if (currentGrant == null)
                    {
                        continue;
                    }

                    // A null scope counts as empty; Contains and RemoveAll use ordinal,
                    // case-sensitive string equality, so a code that differs only by case is left
                    // in place.
                    var scopes = (currentGrant.Scope ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (!scopes.Contains(deprecatedPermission.Code))
                    {
                        continue;
                    }

                    scopes.RemoveAll(s => s == deprecatedPermission.Code);
                    // Example: scope "User.Read Mail.Send" with deprecated "Mail.Send" leaves
                    // ["User.Read"], which is saved as "User.Read"; a scope of only "Mail.Send"
                    // leaves an empty list, and the grant is deleted below.
                    if (scopes.Count > 0)
                    {
                        currentGrant.Scope = string.Join(" ", scopes);
                        MsGraphServicePrincipalHelper.UpdateServicePrincipalsDelegationGrants(connection, application, currentGrant);
                        continue;
                    }

                    // Reached only when the deprecated code was the last scope on the grant.
                    MsGraphServicePrincipalHelper.RemoveServicePrincipalsDelegationGrants(connection, application, currentGrant);
                }
                catch (Exception e)
                {
                    // Errors are logged and not rethrown, so Verify can finish even when a
                    // deprecated grant cannot be changed.
                    Trace.TraceError("Is failed to remove deprecated permission: " + deprecatedPermission.Code +
                                     ", Resource: " + deprecatedPermission.ResourceDisplayName + ", " +
                                     "ResourceId: " + deprecatedPermission.Id + ", " +
                                     "ResourceSvcObjectId: ");
                    Trace.TraceError(string.Format(Labels.CanNotUpdateAzureApp, e));
                }
            }
            Trace.TraceInformation(Labels.RemovingDeprecatedDelegationPermissionCompleted);
        }

        /// <summary>
        /// Creates an app role assignment for each required application permission that does not
        /// have one yet; assignments that already exist are left unchanged.
        /// </summary>
        private void ApplyApplicationLevelPermissions(IGraphApiConnection connection, MsGraphServicePrincipal application, IEnumerable<Permission> requiredPermissions)
        {
            if (!requiredPermissions.Any())
            {
                return;
            }

            Trace.TraceInformation(Labels.ApplyApplicationPermissionsToAzureAzureApp);

            IEnumerable<MsGraphAppRoleAssignment> appRoleAssignments = MsGraphServicePrincipalHelper.GetServicePrincipalAppRoleAssignments(connection, application);
            foreach (var requiredPermission in requiredPermissions)
            {
                // A match needs both the app role id and the resource service principal id,
                // compared ignoring case; the same role id on another resource does not count.
                var currentAssignment = appRoleAssignments.SingleOrDefault(r => string.Compare(r.AppRoleId, requiredPermission.Id, StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(r.ResourceId, requiredPermission.ResourceSvcId, StringComparison.OrdinalIgnoreCase) == 0);
                if (currentAssignment == null)
                {
                    // The new assignment gives the service principal the permission's app role on
                    // the resource's service principal, with display names copied for readability.
                    currentAssignment = new MsGraphAppRoleAssignment();
                    currentAssignment.ResourceId = requiredPermission.ResourceSvcId;
                    currentAssignment.ResourceDisplayName = requiredPermission.ResourceDisplayName;
                    currentAssignment.PrincipalDisplayName = application.DisplayName;
                    currentAssignment.PrincipalId = application.ObjectId;
                    currentAssignment.PrincipalType = application.ObjectType;
                    currentAssignment.AppRoleId = requiredPermission.Id;
                    MsGraphServicePrincipalHelper.UpdateServicePrincipalsRoleAssignment(connection, application, currentAssignment);
                }
            }
            Trace.TraceInformation(Labels.ApplyingApplicationPermissionsCompleted);
        }

        /// <summary>
        /// Deletes the app role assignment for each deprecated application permission, if there is
        /// one. Assignments are read once before the loop, and each permission is tried on its own.
        /// </summary>
        private void ResetApplicationLevelPermissions(
            IGraphApiConnection connection,
            MsGraphServicePrincipal application,
            IEnumerable<Permission> requiredPermissions)
        {
            if (!requiredPermissions.Any())
            {
                return;
            }

            Trace.TraceInformation(Labels.RemovingDeprecatedApplicationPermissionsFromAzureApp);

            IEnumerable<MsGraphAppRoleAssignment> appRoleAssignments = MsGraphServicePrincipalHelper.GetServicePrincipalAppRoleAssignments(connection, application);
            foreach (var deprecatedPermission in requiredPermissions)
            {
                try
                {
                    // Uses the same id and resource match as the apply pass, so only the
                    // assignment for this exact role and resource is removed.
                    MsGraphAppRoleAssignment currentAssignment = appRoleAssignments.SingleOrDefault(r => string.Compare(r.AppRoleId, deprecatedPermission.Id, StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(r.ResourceId, deprecatedPermission.ResourceSvcId, StringComparison.OrdinalIgnoreCase) == 0);
                    if (currentAssignment == null)
                    {
                        continue;
                    }

                    MsGraphServicePrincipalHelper.RemoveServicePrincipalsRoleAssignment(connection, application, currentAssignment);
                }
                catch (Exception e)
                {
                    // Errors are logged and the loop moves to the next deprecated permission, so
                    // every one of them is tried.
                    Trace.TraceError("Is failed to remove deprecated permission: " + deprecatedPermission.Code +
                                     ", Resource: " + deprecatedPermission.ResourceDisplayName + ", " +
                                     "ResourceId: " + deprecatedPermission.Id + ", " +
                                     "ResourceSvcObjectId: ");
                    Trace.TraceError(string.Format(Labels.CanNotUpdateAzureApp, e));
                }
            }

            Trace.TraceInformation(Labels.RemovingDeprecatedApplicationPermissionCompleted);
        }
    }
}
