/*
 * Checks that the configured account holds at least one directory role allowed to read Microsoft
 * Graph audit data, and throws AzureAdValidationException if it does not. A connection can be
 * supplied through the three-argument constructor. Otherwise Validate builds one from the scope
 * settings on its first call and keeps it for later calls. Both paths target the Graph beta API.
 * The list of supported role names drives both the role check and the text of the error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.AzureAd;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.MicrosoftGraph.Models;
using Ellavan.O365.AzureAd.MsGraph.Exceptions;
using Ellavan.O365.CloudServices;

namespace Ellavan.O365.AzureAd.MsGraph
{
  public class MsGraphAuditLogValidator : IValidator
  {
    private MsGraphApiConnection _msGraphApiConnection;
    private readonly ScopeCommonSettings _scopeCommonSettings;
    private readonly ApiEndpointConfig _azureApiEndpointConfig;
    /// <summary>
    /// These display names are matched against the tenant's role definitions and are also listed in
    /// the validation message.
    /// </summary>
    private static readonly List<string> MsGraphSupportedRoles =
      new List<string>
      {
        RbacRoles.GlobalReader,
        RbacRoles.ComplianceManager,
        RbacRoles.ReportReader,
        RbacRoles.SecurityAdministrator,
        RbacRoles.SecurityReader,
        RbacRoles.UsageSummaryReportsReader,
        RbacRoles.User
      };

    public MsGraphAuditLogValidator(ScopeCommonSettings scopeCommonSettings, ApiEndpointConfig apiEndpointConfig)
    {
      _scopeCommonSettings = scopeCommonSettings;
      _azureApiEndpointConfig = apiEndpointConfig;
    }

    public MsGraphAuditLogValidator(ScopeCommonSettings scopeCommonSettings, IAuthenticatedClient connection, ApiEndpointConfig apiEndpointConfig) : this(scopeCommonSettings, apiEndpointConfig)
    {
      _msGraphApiConnection = new MsGraphApiConnection(connection, apiEndpointConfig, GraphApiVersion.MsGraphBeta);
    }

    public void Validate()
    {
      if (_msGraphApiConnection == null)
      {
        _msGraphApiConnection =
          new MsGraphApiConnection(
            AzureAdHelper.AuthenticatedClientManager.CreateAuthenticatedClient(_scopeCommonSettings,
              new GraphApiConnectionSettings(), _azureApiEndpointConfig, null, AzureApplicationType.Azure365),
            _azureApiEndpointConfig, GraphApiVersion.MsGraphBeta);
      }
      // The user's roles are looked up by the account's user name, over the same connection that
      // is used for the tenant-wide role list.
      var roles = MsGraphRoleManager.GetUserRoles(_msGraphApiConnection, _scopeCommonSettings.AccountInfo.UserName);
      var allRoles = MsGraphRoleManager.GetAllRoles(_msGraphApiConnection);
      // Only tenant roles whose displayName equals a supported name, ignoring case, are kept, so a
      // supported role missing from the tenant is never checked.
      var msGraphSupportedAndExistRoles = allRoles.Where(e => MsGraphSupportedRoles.Contains(e.displayName, StringComparer.OrdinalIgnoreCase)).ToList();
      // When the result is false, the exception below stops validation.
      var result = MsGraphRoleManager.CheckAnyRole(roles, msGraphSupportedAndExistRoles);
      if (!result)
      {
        throw new AzureAdValidationException(GetUserValidationMessage(_scopeCommonSettings.AccountInfo.UserName));
      }
    }

    public static string GetUserValidationMessage(string user)
    {
      // The message names the user and every supported role, joined with ", ", including roles
      // that the tenant does not define.
      var msg = string.Format(global::Ellavan.O365.AzureAd.Resources.Resources.AzureAdValidationExceptionRoles, user, string.Join(", ", MsGraphSupportedRoles.ToArray()));
      return msg;
    }
  }
}
