using System.IO;
using System.Security;

using Ellavan.Common.Services.Impersonation;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;


namespace Ellavan.ADA.Common.Repository
{
    /// <summary>
    /// A class encapsulating an access point to a Long-Term Storage.
    /// </summary>
    /// <remarks>
    /// A Long-Term Storage can be accessed either under the current account, or under a custom account when custom account usage is enabled.
    /// </remarks>
    public class LongTermStorageRepository
    {
        private readonly ActiveDirectoryRepository activeDirectoryRepository;
        private readonly GroupPolicyRepository groupPolicyRepository;


        /// <summary>
        /// Creates an instance of <see cref="LongTermStorageRepository"/>.
        /// </summary>
        public LongTermStorageRepository(string directory, IImpersonator impersonator = null)
        {
            // Both collections share one directory and one impersonator, so they are always
            // accessed under the same account.
            activeDirectoryRepository = new ActiveDirectoryRepository(directory, impersonator);
            groupPolicyRepository = new GroupPolicyRepository(directory, impersonator);
        }

        /// <summary>
        /// An instance providing access to the Active Directory Analysis collections.
        /// </summary>
        public ActiveDirectoryRepository ActiveDirectory
        {
            get { return activeDirectoryRepository; }
        }

        /// <summary>
        /// An instance providing access to the Group Policy Analysis collections.
        /// </summary>
        public GroupPolicyRepository GroupPolicy
        {
            get { return groupPolicyRepository; }
        }


        #region Factory methods

        /// <summary>
        /// Creates an instance of the <see cref="LongTermStorageRepository"/>.
        /// </summary>
        public static LongTermStorageRepository Create(ScopeCommonSettings item, AuditArchiveSettings auditArchiveSettings)
        {
            // The archive lives under "Auto-AD-Archive", one subfolder per scope name, below the
            // configured archive path.
            return Create(Path.Combine(auditArchiveSettings.Path, Path.Combine("Auto-AD-Archive", item.Name)), auditArchiveSettings.Account, auditArchiveSettings.Password, auditArchiveSettings.UseCustomAccount);
        }


        /// <summary>
        /// Creates an instance of the <see cref="LongTermStorageRepository"/>.
        /// </summary>
        public static LongTermStorageRepository Create(string path, string user, SecureString password, bool useCustomAccount)
        {
            IImpersonator impersonateConnection = null;
            if (useCustomAccount)
                impersonateConnection = ImpersonationFactory.CreateImpersonator(user, password, windowsAuthentication: true);

            return new LongTermStorageRepository(path, impersonateConnection);
        }

        #endregion
    }
}
