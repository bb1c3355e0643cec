/*
 * Holds the shared check that an account has the roles and consent required for logon auditing,
 * and leaves the actual role lookup to subclasses through IsInRole. Validate is the throwing entry
 * point used with scope settings. TryValidate reports the outcome as a boolean plus a message.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.O365.AzureAd.GraphAPILogons
{
    internal abstract class LogonsValidator
    {
        private GraphApiConnectionBase _conn;

        protected LogonsValidator(GraphApiConnectionBase conn) => this._conn = conn;

        protected void Validate(ScopeCommonSettings scope)
        {
            // Current-user credentials skip validation entirely. Otherwise the account user name
            // from the scope is checked, and any failure becomes a plain Exception carrying the
            // message.
            if (scope.CredentialsType == CredentialsType.CurrentUser)
            {
                return;
            }

            if (!this.TryValidate(scope.AccountInfo.UserName, out var message))
            {
                throw new Exception(message);
            }
        }

        public bool TryValidate(string userID, out string message)
        {
            var rolesRequired = new List<string>()
            {
                "User",
                "GlobalAdministrator",
                "GlobalReader",
                "User Experience Success Manager",
                "Reports Reader"
            };

            message = null;
            bool isValid = false;

            try
            {
                // The return value of IsInRole is ignored here; only the two out flags decide the
                // outcome.
                this.IsInRole(this._conn, userID, rolesRequired, out var hasRequiredRoles, out var permisssionsGranted);

                Trace.TraceInformation("Role required: " + string.Join(",", rolesRequired.ToArray()));
                Trace.TraceInformation($"Role present: {hasRequiredRoles}, Permissions: {permisssionsGranted}");

                if (hasRequiredRoles && permisssionsGranted)
                {
                    isValid = true;
                    return isValid;
                }

                isValid = false;

                // When roles are missing, the message lists all five required roles, not just the
                // absent ones. When consent is missing, it names the connection's tenant.
                string notFoundRolesString = hasRequiredRoles ? string.Empty : string.Join(",", rolesRequired.ToArray());
                string notGrantedConsent = permisssionsGranted ? string.Empty : this._conn.CloudConnection.TenantName;

                // There are three failure messages: roles missing only, consent missing only, and
                // the final branch. That branch is reached only when both flags are false, since
                // both true returned above.
                if (!hasRequiredRoles && permisssionsGranted)
                {
                    message = "The user " + userID + " does not have the next required role(s): " + notFoundRolesString + "."
                    + " Please refer to the Ellavan Authorization Management for Active Directory solution \"if User does not have the required role assigned\" section";
                }
                else if (!permisssionsGranted && hasRequiredRoles)
                {
                    message = $"Management consent has not been granted in the Office 365 tenant \"{notGrantedConsent}\""
                        + " Please refer to the Ellavan Authorization Management for Active Directory solution \"Grant consent\" section";
                }
                else
                {
                    message = "The user " + userID + " does not have the next required role(s): " + notFoundRolesString + "."
                              + " Please refer to the Ellavan Authorization Management for Active Directory solution \"if User does not have the required role assigned\" section"
                              + $" Management consent has not been granted in the Office 365 tenant \"{notGrantedConsent}\""
                              + "Please refer to the Ellavan Authorization Management for Active Directory solution \"Grant consent\" section";
                }
            }
            catch (Exception ex)
            {
                // Any exception from the role check or from building the message yields false with
                // the exception's own message, which Validate then throws as a generic Exception.
                Trace.TraceInformation("Logon auditing failed with exception " + ex);
                isValid = false;
                message = ex.Message;
            }

            return isValid;
        }

        /// <summary>
        /// Implementations set the two flags read by TryValidate; the bool result is not used
        /// there.
        /// </summary>
        protected abstract bool IsInRole(IGraphApiConnection conn, string userID, IEnumerable<string> requiredRoles, out bool isPresentInEveryRequiredRole, out bool isEveryRequiredRoleGranted);
    }
}
