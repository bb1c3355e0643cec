/*
 * Validates a scope's Exchange Online account over a PowerShell connection. It opens the
 * connection if needed, skips every check when the stored admin audit log settings disable
 * validation, and otherwise resolves the tenant name and runs an account check and a tenant scope
 * check through a ValidationManager. The connection is disposed together with this object.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.Common.Powershell;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using Ellavan.O365.ExchangeAuditServices.Validation;
using AccountValidator = Ellavan.O365.ExchangeAuditServices.Validation.ExchangeAccountValidator;

namespace Ellavan.O365.ExchangeOnline
{
    public class ExchangeAccountValidator : IValidator, IDisposable
    {
        private readonly ScopeCommonSettings _settings;
        private readonly string _shortTermPath;
        private readonly IPowershellConnection _connection;

        public ExchangeAccountValidator(IPowershellConnection connection, ScopeCommonSettings scopeSettings, string shortTermPath)
        {
            this._connection = connection;
            _shortTermPath = shortTermPath;
            _settings = scopeSettings;
        }

        public void Validate()
        {
            // The connection is opened before the settings are read, so it is opened even when
            // validation turns out to be disabled.
            if (this._connection.State != PowershellConnectionState.Open)
            {
                this._connection.Open();
            }

            AdminAuditLogCollectorSettings adminAuditSettings = AdminAuditLogCollectorSettingsManager.GetSettings(_settings.Id, _shortTermPath);
            if (adminAuditSettings.DisableValidation)
            {
                return;
            }

            var exchAccValidator = new AccountValidator(this._connection, _settings.AccountInfo);

            // The tenant scope check and the resolver both receive the account validator's
            // GetTenantName as a delegate, not a value, so the name is looked up only when they
            // invoke it.
            var tenantScopeValidator = new TenantScopeValidator(_shortTermPath, _settings.Id.ToString(p.da(-2100828534)), exchAccValidator.GetTenantName);

            var resolver = new AccountTenantResolver(_shortTermPath);
            // Tenant resolution runs before the validators, so if it throws, neither the account
            // check nor the tenant scope check runs.
            resolver.ResolveTenantName(_settings.AccountInfo, exchAccValidator.GetTenantName, true);

            new ValidationManager(new List<IValidator>() { exchAccValidator, tenantScopeValidator }).Validate();
        }

        public void Dispose()
        {
            // Disposing this validator also disposes the connection handed to the constructor, so
            // the caller must not use that connection afterwards.
            if (this._connection != null)
            {
                this._connection.Dispose();
            }
        }
    }
}
