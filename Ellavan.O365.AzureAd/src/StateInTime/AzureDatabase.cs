/*
 * Groups the state-in-time entity storages of the Azure AD snapshot over one database operator and
 * writes them together. Every storage is created lazily on first access and shares this instance,
 * and some are built on others, such as users on assigned licenses and sign-ins. Commit gathers
 * the data tables of all twelve storages and saves them in one bulk call. It then empties each
 * storage so the next batch starts fresh.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class AzureDatabase : StateInTimeDatabase
    {
        /// <summary>
        /// Passes the operator and metadata to the base; no storage is created here.
        /// </summary>
        public AzureDatabase(DatabaseOperator dbOperator, StateInTimeMetadata metadata) : base(dbOperator, metadata)
        {
        }

        /// <summary>
        /// Each getter below follows the same pattern: the backing field stays null until the first
        /// read, and after that the same instance is returned.
        /// </summary>
        public DirectoryRoleEntityStorage DirectoryRoleStorage
        {
            get
            {
                if (_directoryRoleStorage == null)
                    _directoryRoleStorage = new DirectoryRoleEntityStorage(this);

                return _directoryRoleStorage;
            }
        }

        /// <summary>
        /// Reading UserStorage first also creates the assigned-license, license-to-plan, sign-in,
        /// issuer and sign-in-type storages it depends on.
        /// </summary>
        public UserEntityStorage UserStorage
        {
            get
            {
                if (_usersStorage == null)
                    _usersStorage = new UserEntityStorage(this, UserAssignedLicensesStorage, SignInEntityStorage);

                return _usersStorage;
            }
        }

        public LicenseEntityStorage LicenseStorage
        {
            get
            {
                if (_licensesStorage == null)
                    _licensesStorage = new LicenseEntityStorage(this);

                return _licensesStorage;
            }
        }

        public ServicePlanEntityStorage ServicePlanStorage
        {
            get
            {
                if (_servicePlansStorage == null)
                    _servicePlansStorage = new ServicePlanEntityStorage(this);

                return _servicePlansStorage;
            }
        }

        /// <summary>
        /// The sign-in and license-mapping storages are private; outside code reaches them only
        /// through the storages built on them and through Commit.
        /// </summary>
        private SignInTypeEntityStorage SignInTypeEntityStorage
        {
            get
            {
                if (_signInTypeStorage == null)
                    _signInTypeStorage = new SignInTypeEntityStorage(this);

                return _signInTypeStorage;
            }
        }

        private IssuerEntityStorage IssuerStorage
        {
            get
            {
                if (_issuerStorage == null)
                    _issuerStorage = new IssuerEntityStorage(this);

                return _issuerStorage;
            }
        }

        private SignInEntityStorage SignInEntityStorage
        {
            get
            {
                if (_signInStorage == null)
                    _signInStorage = new SignInEntityStorage(this, IssuerStorage, SignInTypeEntityStorage);

                return _signInStorage;
            }
        }

        private LicenseToPlanEntityStorage LicenseToPlanStorage
        {
            get
            {
                if (_licenseToPlanStorage == null)
                    _licenseToPlanStorage = new LicenseToPlanEntityStorage(this);

                return _licenseToPlanStorage;
            }
        }

        private UserAssignedLicenseEntityStorage UserAssignedLicensesStorage
        {
            get
            {
                if (_userAssignedLicenseStorage == null)
                    _userAssignedLicenseStorage = new UserAssignedLicenseEntityStorage(this, LicenseToPlanStorage);

                return _userAssignedLicenseStorage;
            }
        }

        public GroupEntityStorage GroupStorage
        {
            get
            {
                if (_groupStorage == null)
                    _groupStorage = new GroupEntityStorage(this);

                return _groupStorage;
            }
        }

        public GroupMembershipEntityStorage GroupMembershipStorage
        {
            get
            {
                if (_groupMembershipStorage == null)
                    _groupMembershipStorage = new GroupMembershipEntityStorage(this);

                return _groupMembershipStorage;
            }
        }

        public GroupMemberEntityStorage GroupMemberStorage
        {
            get
            {
                if (_groupMemberStorage == null)
                    _groupMemberStorage = new GroupMemberEntityStorage(this);

                return _groupMemberStorage;
            }
        }

        /// <summary>
        /// Reading each property here creates any storage not yet used, so all twelve contribute
        /// tables. Tables are gathered with sign-in types and issuers before sign-ins, and with
        /// license-to-plan and assigned licenses before users, matching the construction
        /// dependencies above.
        /// </summary>
        public void Commit()
        {
            var tables = new List<DataTable>();
            tables.AddRange(SignInTypeEntityStorage.GetData());
            tables.AddRange(IssuerStorage.GetData());
            tables.AddRange(SignInEntityStorage.GetData());
            tables.AddRange(ServicePlanStorage.GetData());
            tables.AddRange(LicenseStorage.GetData());
            tables.AddRange(LicenseToPlanStorage.GetData());
            tables.AddRange(UserAssignedLicensesStorage.GetData());
            tables.AddRange(UserStorage.GetData());
            tables.AddRange(DirectoryRoleStorage.GetData());
            tables.AddRange(GroupStorage.GetData());
            tables.AddRange(GroupMemberStorage.GetData());
            tables.AddRange(GroupMembershipStorage.GetData());
            // Tables and their names go to BulkSave as two index-aligned arrays, with each name
            // taken from its own table's TableName.
            DatabaseOperator.BulkSave(tables.ToArray(), tables.Select(t => t.TableName).ToArray());
            // Clearing happens only after BulkSave returns, so if the save throws, every storage
            // keeps its rows.
            SignInEntityStorage.Clear();
            SignInTypeEntityStorage.Clear();
            IssuerStorage.Clear();
            ServicePlanStorage.Clear();
            LicenseStorage.Clear();
            LicenseToPlanStorage.Clear();
            UserAssignedLicensesStorage.Clear();
            UserStorage.Clear();
            DirectoryRoleStorage.Clear();
            GroupStorage.Clear();
            GroupMemberStorage.Clear();
            GroupMembershipStorage.Clear();
        }

        #region Private

        /// <summary>
        /// These are the backing fields for the lazy properties; each is null until its property is
        /// first read.
        /// </summary>
        private DirectoryRoleEntityStorage _directoryRoleStorage;
        private UserEntityStorage _usersStorage;
        private LicenseEntityStorage _licensesStorage;
        private ServicePlanEntityStorage _servicePlansStorage;
        private UserAssignedLicenseEntityStorage _userAssignedLicenseStorage;
        private LicenseToPlanEntityStorage _licenseToPlanStorage;
        private SignInEntityStorage _signInStorage;
        private IssuerEntityStorage _issuerStorage;
        private SignInTypeEntityStorage _signInTypeStorage;
        private GroupEntityStorage _groupStorage;
        private GroupMembershipEntityStorage _groupMembershipStorage;
        private GroupMemberEntityStorage _groupMemberStorage;

        #endregion
    }
}
