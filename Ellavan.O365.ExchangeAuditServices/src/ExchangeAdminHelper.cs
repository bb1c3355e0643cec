/*
 * Checks that an Exchange Online account can be used for auditing. It opens the PowerShell
 * connection, resolves the account to an identity, then runs one query per required role and
 * throws a resource message naming any missing roles. Each query runs inside ExecuteAndTry, which
 * traces and rethrows failures, and returns its result through a local function's closure.
 * GetCloudDomain reads the organization name over the same connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Security.Principal;
using Ellavan.Common.Powershell;
using Ellavan.O365.ExchangeAuditServices.Validation;

internal static class ExchangeAdminHelper
{
    /// <summary>
    /// The roles that ConnectAndVerify requires; checking each one costs a separate PowerShell
    /// command.
    /// </summary>
    private static readonly string[] EadRequieredRoles = new string[3]
    {
        "Audit Logs",
        "View-Only Configuration",
        "View-Only Recipients"
    };

    /// <summary>
    /// The name must contain '@', and this is checked before any connection is opened, so a null
    /// name throws at that check. An empty identity from the lookup is treated as an unknown user.
    /// </summary>
    public static void ConnectAndVerify(string userName, IPowershellConnection connection)
    {
        System.Diagnostics.Trace.TraceInformation("Impersonate credentials for user: " + userName);
        if (!userName.Contains('@'))
            throw new ArgumentException(ResourceStrings.GetResourceStringE());
        System.Diagnostics.Trace.TraceInformation("Openning connection..");
        connection.Open();
        System.Diagnostics.Trace.TraceInformation("Connection has been openned!");
        string validUserIdentity = ExchangeAdminHelper.FindAndValidateUserId(connection, userName);
        if (string.IsNullOrEmpty(validUserIdentity))
            throw new Exception(ResourceStrings.GetResourceStringD());
        ExchangeAdminHelper.VerifyRoleAssignment(connection, validUserIdentity, ExchangeAdminHelper.EadRequieredRoles);
    }

    private static void VerifyRoleAssignment(IPowershellConnection connection, string targetUserIdentity, string[] rolesToCheck)
    {
        // Collects the roles the user lacks, not the ones the user has.
        System.Collections.Generic.List<string> assignedRoles = new System.Collections.Generic.List<string>();
        foreach (string roleName in rolesToCheck)
        {
            if (!ExchangeAdminHelper.HasRoleAssignmentUsingSplitConnection(connection, roleName, targetUserIdentity))
                assignedRoles.Add(roleName);
        }
        // One missing role uses the single-role message. Two or more are joined with ", " (for
        // example "Audit Logs, View-Only Recipients") into the plural message. With none missing,
        // the method returns normally.
        if (assignedRoles.Count == 1)
            throw new Exception(string.Format(ResourceStrings.GetResourceStringB(), (object)assignedRoles[0]));
        if (assignedRoles.Count <= 1)
            return;
        string roleNames = string.Join(", ", assignedRoles.ToArray());
        throw new Exception(string.Format(ResourceStrings.GetResourceStringC(), (object)roleNames));
    }

    /// <summary>
    /// Traces the full exception text, then rethrows with a bare throw so callers see the original
    /// exception and stack trace.
    /// </summary>
    private static void ExecuteAndTry(Action action)
    {
        try
        {
            action.Invoke();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.TraceError("ExchangeRunspaceConfiguration. Error: {0}", new object[1]
            {
                ex.ToString()
            });
            throw;
        }
    }

    /// <summary>
    /// Returns the Name of the first result object that has a member named exactly "Name" (ordinal
    /// comparison). It returns an empty string when the command returns null or no such object.
    /// </summary>
    private static string FindAndValidateUserId(IPowershellConnection connection, string targetUserName)
    {
        string result = string.Empty;

        void ConmandMethod()
        {
            System.Diagnostics.Trace.TraceInformation(StringLookup.GetString(-587406004), new object[1]
            {
                targetUserName
            });
            using (IPowershellCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = string.Format(StringLookup.GetString(-587406030), (object)targetUserName);
                cmd.IsScript = true;
                ICollection<PSObject> executeResult = cmd.Execute();
                if (executeResult != null)
                {
                    foreach (PSObject item in executeResult)
                    {
                        PSMemberInfo memberInfo = item.Members.FirstOrDefault(m => string.Equals(m.Name, "Name", StringComparison.Ordinal));
                        if (memberInfo != null)
                        {
                            result = (string)memberInfo.Value;
                            break;
                        }
                    }
                }
            }
            System.Diagnostics.Trace.TraceInformation(StringLookup.GetString(-587406087), new object[1]
            {
                result
            });
        }

        ExchangeAdminHelper.ExecuteAndTry(new Action(ConmandMethod));
        return result;
    }

    private static bool HasRoleAssignmentUsingSplitConnection(IPowershellConnection connection, string roleName, string targetUserId)
    {
        bool roleMissing = true;

        void ConmandMethod()
        {
            using (IPowershellCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = string.Format(StringLookup.GetString(-587406164), (object)roleName, (object)targetUserId);
                cmd.IsScript = true;
                System.Diagnostics.Trace.TraceInformation(StringLookup.GetString(-587406243), new object[1]
                {
                    roleName
                });
                ICollection<PSObject> executeResult = cmd.Execute();
                // Only a non-null, empty result marks the role missing. A null result leaves
                // roleMissing false, so the role counts as assigned. An exception from Execute
                // propagates through ExecuteAndTry.
                roleMissing = executeResult != null && executeResult.Count == 0;
            }
        }

        ExchangeAdminHelper.ExecuteAndTry(new Action(ConmandMethod));
        return !roleMissing;
    }

    /// <summary>
    /// Delegates to CloudDomainResolver, which opens the connection again and throws if no
    /// organization name comes back.
    /// </summary>
    public static string GetCloudDomain(IPowershellConnection connection)
    {
        return CloudDomainResolver.GetOrganizationMetadata(connection).CloudDomainName;
    }
}
