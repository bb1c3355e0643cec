/*
 * Sets up process-wide singletons that later Active Directory work relies on. These are the
 * directory service, protocol, AD and management connection factories, the name translator, the
 * addumper caller and the impersonator. Credentials come from the scope's stored service account
 * or from the caller; the dummy variant passes empty ones with impersonation off. The
 * signing-and-sealing flag and the DC locator setting are read per scope first, the latter through
 * AD search settings loaded from registry archive settings and config server scope settings.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers.SettingsUpdater;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.OmitLists;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.AuditCore;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Impersonation;

namespace Ellavan.ADA.Workflow.Common
{
    public static class InitializationManager
    {
        public static void InitializeSingletonAdConnectionFactories(Guid containerId, Guid auditSystemId, Guid scopeItemId, bool userImpersonatio = true)
        {
            // Reads the account stored for this scope and forwards its user name and password to
            // the overload that does the work.
            AccountInfo accountInfo = GetServiceAccount(containerId, scopeItemId);
            InitializeSingletonAdConnectionFactories(containerId, auditSystemId, scopeItemId, accountInfo.UserName, accountInfo.Password, userImpersonatio);
        }

        public static void InitializeDummySingletonAdConnectionFactories(Guid containerId, Guid auditSystemId, Guid scopeItemId)
        {
            // Passes an empty user name, an empty SecureString and no impersonation, so the
            // impersonator singleton gets its parameterless initialization.
            InitializeSingletonAdConnectionFactories(containerId, auditSystemId, scopeItemId, string.Empty, new SecureString(), false);
        }

        public static void InitializeSingletonAdConnectionFactories(Guid containerId, Guid auditSystemId, Guid scopeItemId,
            string userName, SecureString password, bool userImpersonation = true)
        {
            CollectorsNodeProvider collectorsNodeProvider = new CollectorsNodeProvider(containerId, scopeItemId);
            // The same signing-and-sealing flag is passed to all four connection factories below.
            bool encrypted = collectorsNodeProvider.SigningAndSealing;
            AdSearchSettings adSearchSettings = LoadAdSearchSettings(containerId, auditSystemId, scopeItemId);

            AdConnectionFactoryCreator.InitializeDirectoryServiceConnectionFactory(
                userName,
                password,
                userImpersonation,
                encrypted);

            AdConnectionFactoryCreator.InitializeDirectoryServiceProtocolConnectionFactory(
                userName,
                password,
                userImpersonation,
                encrypted);

            // When the DC locator is disabled, the AD connection factory is wrapped in
            // NoLocatorAdConnectionFactoryProxy; otherwise the identity function leaves it as
            // created.
            bool shouldSkipLocation = adSearchSettings.DcLocatorUsage == DcLocatorUsage.Disabled;
            System.Diagnostics.Trace.TraceInformation($"AD connection factory: shouldSkipLocation = {shouldSkipLocation}");
            Func<IActiveDirectoryConnectionFactory, IActiveDirectoryConnectionFactory> wrapper = shouldSkipLocation
                ? new Func<IActiveDirectoryConnectionFactory, IActiveDirectoryConnectionFactory>(factory => new NoLocatorAdConnectionFactoryProxy(factory))
                : new Func<IActiveDirectoryConnectionFactory, IActiveDirectoryConnectionFactory>(factory => factory);

            AdConnectionFactoryCreator.InitializeActiveDirectoryConnectionFactory(userName, password, userImpersonation, encrypted, wrapper);

            AdConnectionFactoryCreator.InitializeManagementConnectionFactory(
                userName,
                password,
                userImpersonation,
                encrypted);

            // The name translator receives credentials only when impersonation is on; otherwise
            // both arguments are null.
            NameTranslatorFactory.Initialize(
                userImpersonation ? userName : null,
                userImpersonation ? password : null);

            // The domain configuration singleton is initialized here only when the DC locator is
            // disabled, using a forest provider by server and a cached domain controllers
            // provider.
            if (shouldSkipLocation)
            {
                Singleton<DomainConfiguration>.Instance.Initialize(
            // do not change the parameter order
                new ForestProviderByServer()
                , new Ellavan.ADA.Common.Configurations.DomainControllersProviderCached(true, true));
            }

            AddumperInitializator.InitializeAddumperCallerSingleton(
                userName,
                password,
                true,
                userImpersonation);

            // With impersonation on, the impersonator singleton stores the given credentials; with
            // it off, the parameterless form is used.
            if (userImpersonation)
            {
                ImpersonatorSingleton.Initialize(
                    userName,
                    password);
            }
            else
            {
                ImpersonatorSingleton.Initialize();
            }
        }

        public static void InitializeOmitListManager(Guid containerId, Guid auditSystemId)
        {
            UiOmitListManager.Initialize(containerId, auditSystemId);
        }

        private static AccountInfo GetServiceAccount(Guid containerId, Guid scopeItemId)
        {
            AccountInfo accountInfo = new AccountInfoSettingsReader(containerId, scopeItemId).GetAccountInfo();
            return accountInfo;
        }

        private static ScopeCommonSettings GetScopeItemSetting(Guid containerId, Guid scopeItemId)
        {
            // A blank settings object is filled in place by the updater from the config server for
            // this container and scope.
            ScopeCommonSettings ScopeCommonSettings = new ScopeCommonSettings();
            ScopeCommonSettingsUpdater scopeCommonSettingsUpdater = new ScopeCommonSettingsUpdater(ConfigServerFactory.GetInstance(), containerId, scopeItemId);
            scopeCommonSettingsUpdater.UpdateSettings(ScopeCommonSettings);
            return ScopeCommonSettings;
        }

        private static AuditArchiveSettings GetAuditArchiveSettings(Guid auditSystemId)
        {
            CommonSettings commonSettings = new CommonSettings();
            CommonSettingsUpdaterByRegistry commonSettingsUpdater = new CommonSettingsUpdaterByRegistry(auditSystemId);
            commonSettingsUpdater.UpdateCommonSettings(commonSettings);
            return commonSettings.AuditArchive;
        }
        public static void InitializeServiceAccountSettings(Guid containerId, Guid auditSystemId, Guid scopeItemId)
        {
            AccountInfo accountInfo = GetServiceAccount(containerId, scopeItemId);
            // CoInitializeSecurity is called only when the stored account is recognised as a
            // service account credential. COM accepts this call once per process and before any
            // interface is marshalled, so it has to run early. Here -1 lets COM choose the
            // authentication services, with identify-level impersonation and static cloaking.
            if (AccountHelper.IsServiceAccountCred(accountInfo.UserName, accountInfo.Password) == true)
            {
                NativeAPI.CoInitializeSecurity(
                     IntPtr.Zero
                     , -1
                     , IntPtr.Zero
                     , IntPtr.Zero
                     , NativeAPI.RpcAuthnLevel.Default
                     , NativeAPI.RpcImpLevel.Identify
                     , IntPtr.Zero
                     , NativeAPI.EoAuthnCap.DYNAMIC | NativeAPI.EoAuthnCap.STATIC_CLOAKING
                     , IntPtr.Zero);
            }
        }


        /// <summary>
        /// Reads audit archive settings from the registry and scope settings from the config
        /// server, then builds a repository from both with CreateStaRepository. The AD search
        /// settings are loaded from that repository's settings directory and base directory.
        /// </summary>
        public static AdSearchSettings LoadAdSearchSettings(Guid containerId, Guid auditSystemId, Guid scopeItemId)
        {
            AuditArchiveSettings auditArchiveSettings = GetAuditArchiveSettings(auditSystemId);
            ScopeCommonSettings commonWorkflowSettings = GetScopeItemSetting(containerId, scopeItemId);
            Repository repo = RepositoryFactory.CreateStaRepository(
                auditArchiveSettings, 
                commonWorkflowSettings);

            AdSearchSettings adSearchSettings = new AdSearchSettingsManager(repo.Common.SettingsDirectory, repo.BaseDirectory).Load();
            return adSearchSettings;
        }
    }
}
