/*
 * Reads a group policy's version by guid from a domain controller and turns any failure into a
 * false result. TryReadPolicyVersion traces the request and runs ReadPolicyVersion inside a
 * TimeDiagnostic scope. That method picks a controller through GetDomainController, builds a
 * GpoVersionProvider with the scope's domain name and account, and asks it for the version. Each
 * call repeats the controller lookup and creates a new provider, taking all settings from the
 * injected GroupPolicySettings.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DirectorySynchronization;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Tracing;
using Ellavan.ADA.GroupPolicy.GPO;
using Ellavan.ADA.GroupPolicy.Properties;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    // ReSharper disable ArrangeThisQualifier

    /// <summary>
    /// The implementation of <see cref="IGpoVersionReader"/>
    /// </summary>
    internal class GpoVersionReader : IGpoVersionReader
    {
        private readonly GroupPolicySettings _settings;
        private readonly ILogger _logger;
        public GpoVersionReader(GroupPolicySettings settings, ILogger logger)
        {
            _settings = settings;
            _logger = logger;
        }
        private GroupPolicySettings GetSettings()
        {
            var instance = this;
            return instance._settings;
        }
        private ILogger GetLogger()
        {
            var instance = this;
            return instance._logger;
        }

        #region Implementation of IGpoVersionReader
        /// <summary>
        /// Reads the policy version.
        /// </summary>
        /// <param name="guid">The guid.</param>
        /// <param name="version">The version.</param>
        /// <returns>
        /// <c>true</c> if the version was read; otherwise, <c>false</c>.
        /// </returns>
        public bool TryReadPolicyVersion(Guid guid, out GroupPolicyVersion version)
        {
            Trace.TraceInformation(
                string.Format(
                    "Read policy version by guid {0}", guid));
            // The using scope covers the whole read, so the TimeDiagnostic is disposed only after
            // ReadPolicyVersion has returned.
            using (new TimeDiagnostic())
                return ReadPolicyVersion(guid, out version);
        }
        private bool ReadPolicyVersion(Guid guid, out GroupPolicyVersion version)
        {
            GpoVersionProvider provider = null;
            Exception error = null;
            // This is set before the try so the out parameter is null on every failure path,
            // including an exception from GetPolicyVersion itself.
            version = null;
            try
            {
                var created = new GpoVersionProvider(GetDomainController(), GetSettings().ScopeSettings.Name,
                    GetSettings().ScopeSettings.AccountInfo);
                provider = created;
                version = provider.GetPolicyVersion(guid);
            }
            catch (Exception ex)
            {
                // Any exception, including the one GetDomainController throws when no controller
                // is found, is traced with the guid and becomes a false result instead of
                // propagating.
                error = ex;
                Trace.TraceError(string.Format(Resources.ErrorReadPolicyVersion, guid, error));
                return false;
            }
            return true;
        }
        private string GetDomainController()
        {
            var domain = GetSettings().ScopeSettings.Name;
            var listName = EllaVanListNames.ListName[UserListNames.SrvDcList];
            var userName = GetSettings().ScopeSettings.AccountInfo.UserName;
            var dcName = DirSyncDcListManager.GetValidDcName(domain, listName, userName,
                GetSettings().ScopeSettings.AccountInfo.Password);
            // A null or empty name from the list manager means there is no usable controller;
            // throwing here makes ReadPolicyVersion report false.
            if (string.IsNullOrEmpty(dcName))
                throw new Exception("Can't initialize dc");
            return dcName;
        }
        #endregion
    }
    // ReSharper restore ArrangeThisQualifier
}
