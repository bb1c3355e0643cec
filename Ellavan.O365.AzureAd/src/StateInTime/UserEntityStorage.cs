/*
 * Builds one UserEntity per distinct user object id from snapshot User objects and turns attached
 * entities into rows of an in-memory user DataTable. Create maps the User's fields and resolves
 * its user type to a numeric id through a case-insensitive cache backed by the database operator.
 * It also fills the entity's licenses and sign-ins through the license and sign-in storages.
 * AttachCore then attaches those child entities to their own storages before adding the user's
 * row, whose license-set and sign-in columns point at the children. The constructor runs
 * Initialize, so the table exists before any row is created.
 */
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAd.Snapshot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public partial class UserEntityStorage : EntityStorage<UserEntity>
    {
        private readonly SignInEntityStorage signInEntityStorage;
        private readonly UserAssignedLicenseEntityStorage userAssignedLicenseEntityStorage;

        /// <summary>
        /// Caches type name to id so the database operator is asked only once per distinct name;
        /// keys compare ignoring case, so "Member" and "member" share one id.
        /// </summary>
        private readonly Dictionary<string, int> userTypes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Entities already built, keyed by ObjectId; makes Create return the first entity for a
        /// repeated user.
        /// </summary>
        private readonly Dictionary<Guid, UserEntity> uniqueUsers = new Dictionary<Guid, UserEntity>();
        private DataTable data;
        public UserEntityStorage(
            StateInTimeDatabase database,
            UserAssignedLicenseEntityStorage userAssignedLicenseEntityStorage,
            SignInEntityStorage signInEntityStorage)
            : base(database)
        {
            this.userAssignedLicenseEntityStorage = userAssignedLicenseEntityStorage;
            this.signInEntityStorage = signInEntityStorage;
            this.Initialize();
        }

        /// <summary>
        /// Replaces the table, so calling it again drops rows already attached, while the user and
        /// type caches are kept. CreateRow writes cells by these same column names.
        /// </summary>
        public void Initialize()
        {
            this.data = new DataTable(SubjectTypes.User)
            {
                CaseSensitive = false
            };
            this.data.Columns.Add(UserEntityStorage.ObjectIdColumnName, typeof(Guid));
            this.data.Columns.Add(UserEntityStorage.AccountEnabledColumnName, typeof(bool));
            this.data.Columns.Add(UserEntityStorage.DisplayNameColumnName, typeof(string));
            this.data.Columns.Add(UserEntityStorage.UserTypeIdColumnName, typeof(int));
            this.data.Columns.Add(UserEntityStorage.IsHybridColumnName, typeof(bool));
            this.data.Columns.Add(UserEntityStorage.UserPrincipalNameColumnName, typeof(string));
            this.data.Columns.Add(UserEntityStorage.DepartmentColumnName, typeof(string));
            this.data.Columns.Add(UserEntityStorage.ManagerColumnName, typeof(string));
            this.data.Columns.Add(UserEntityStorage.ManagerEmailColumnName, typeof(string));
            this.data.Columns.Add(UserEntityStorage.TitleColumnName, typeof(string));
            this.data.Columns.Add(UserEntityStorage.LastPasswordChangedColumnName, typeof(DateTime));
            this.data.Columns.Add(UserEntityStorage.IsPasswordNeverExpiresName, typeof(bool));
            this.data.Columns.Add(UserEntityStorage.IsStrongPasswordRequiredName, typeof(bool));
            this.data.Columns.Add(UserEntityStorage.ChangePasswordOnNextSignInName, typeof(bool));
            this.data.Columns.Add(UserEntityStorage.ChangePasswordOnNextSignInWithMFAName, typeof(bool));
            this.data.Columns.Add(UserEntityStorage.CreationDateName, typeof(DateTime));
            this.data.Columns.Add(UserEntityStorage.CityName, typeof(string));
            this.data.Columns.Add(UserEntityStorage.CountryName, typeof(string));
            this.data.Columns.Add(UserEntityStorage.FirstNameName, typeof(string));
            this.data.Columns.Add(UserEntityStorage.LastNameName, typeof(string));
            this.data.Columns.Add(UserEntityStorage.OfficeName, typeof(string));
            this.data.Columns.Add(UserEntityStorage.PhoneNumberName, typeof(string));
            this.data.Columns.Add(UserEntityStorage.LastSyncTime, typeof(DateTime));
            this.data.Columns.Add(UserEntityStorage.LicenseSetIdColumnName, typeof(long));
            this.data.Columns.Add(UserEntityStorage.SignInIdColumnName, typeof(long));
            this.data.Columns.Add(UserEntityStorage.ShowInAddressBook, typeof(bool));
            this.data.Columns.Add(UserEntityStorage.ItemIdColumnName, typeof(int));
            this.data.Columns.Add(UserEntityStorage.SessionIdColumnName, typeof(long));
        }

        /// <summary>
        /// A repeated ObjectId returns the entity built the first time, and the later User's data
        /// is ignored; no new item, license set or sign-ins are created for it.
        /// </summary>
        public UserEntity Create(User user)
        {
            if (!this.uniqueUsers.TryGetValue(user.ObjectId, out UserEntity userEntity))
            {
                if (!this.userTypes.TryGetValue(user.UserType, out var userTypeId))
                {
                    // The database operator is called only the first time a type name is seen; the
                    // returned id is cached for later users.
                    userTypeId = this.Database.DatabaseOperator.AddObjectTypeReturnId(user.UserType);
                    this.userTypes.Add(user.UserType, userTypeId);
                }

                // Dates are stored as their UTC DateTime; the manager name and mail stay null when
                // the user has no manager.
                userEntity = new UserEntity()
                {
                    AccountEnabled = user.AccountEnabled,
                    ChangePasswordOnNextSignIn = user.ChangePasswordNextSignIn,
                    ChangePasswordOnNextSignInWithMfa = user.ChangePasswordNextSignInWithMfa,
                    City = user.City,
                    Country = user.Country,
                    CreationDate = user.CreatedDateTime.UtcDateTime,
                    Department = user.Department,
                    DisplayName = user.DisplayName,
                    FirstName = user.FirstName,
                    IsHybrid = user.OnPremisesSyncEnabled,
                    LastName = user.LastName,
                    LastPasswordChanged = user.LastPasswordChangeDateTime.UtcDateTime,
                    PasswordNeverExpires = user.PasswordNeverExpires,
                    StrongPasswordRequired = user.StrongPasswordRequired,
                    LastSyncTime = user.OnPremisesLastSyncDateTime.UtcDateTime,
                    Manager = user?.Manager?.DisplayName,
                    ManagerEmail = user?.Manager?.Mail,
                    ObjectId = user.ObjectId,
                    Office = user.Office,
                    ShowInAddressBook = user.ShowInAddressList,
                    Title = user.JobTitle,
                    UserPrincipalName = user.UserPrincipalName,
                    Item = this.Database.GetItem(),
                    UserTypeId = userTypeId,
                };

                // Example: phones "A" and "B" become "A,B"; a null or empty list leaves
                // PhoneNumber null.
                if (user.BusinessPhones != null)
                {
                    if (user.BusinessPhones.IsNotEmpty())
                    {
                        userEntity.PhoneNumber = string.Join(",", user.BusinessPhones);
                    }
                }

                // Licenses are only created for a non-empty list, so the license storage's set id
                // advances only for users who hold licenses.
                if (user.AssignedLicenses != null && user.AssignedLicenses.IsNotEmpty())
                {
                    foreach (var license in this.userAssignedLicenseEntityStorage.Create(user.AssignedLicenses))
                    {
                        userEntity.Licenses.Add(license);
                    }
                }

                if (user.Identities != null && user.Identities.IsNotEmpty())
                {
                    foreach (var signInEntity in this.signInEntityStorage.Create(user.Identities))
                    {
                        userEntity.SignIns.Add(signInEntity);
                    }
                }

                // Registered after its children exist, so a later call for the same ObjectId gets
                // the complete entity.
                this.uniqueUsers.Add(user.ObjectId, userEntity);
            }

            return userEntity;
        }

        /// <summary>
        /// Children go to their storages before the user row is added.
        /// </summary>
        protected override void AttachCore(UserEntity entity)
        {
            foreach (var signIn in entity.SignIns)
            {
                this.signInEntityStorage.Attach(signIn);
            }

            foreach (var license in entity.Licenses)
            {
                this.userAssignedLicenseEntityStorage.Attach(license);
            }

            this.data.Rows.Add(this.CreateRow(entity));
        }

        /// <summary>
        /// Fills cells by column name; any cell not assigned below stays DBNull.
        /// </summary>
        private DataRow CreateRow(UserEntity e)
        {
            var row = this.data.NewRow();
            row[UserEntityStorage.ObjectIdColumnName] = e.ObjectId;
            row[UserEntityStorage.AccountEnabledColumnName] = e.AccountEnabled;
            row[UserEntityStorage.DisplayNameColumnName] = e.DisplayName;
            row[UserEntityStorage.UserTypeIdColumnName] = e.UserTypeId;
            row[UserEntityStorage.IsHybridColumnName] = e.IsHybrid;
            row[UserEntityStorage.UserPrincipalNameColumnName] = e.UserPrincipalName;
            row[UserEntityStorage.DepartmentColumnName] = e.Department;
            row[UserEntityStorage.ManagerColumnName] = e.Manager;
            row[UserEntityStorage.ManagerEmailColumnName] = e.ManagerEmail;
            row[UserEntityStorage.TitleColumnName] = e.Title;
            row[UserEntityStorage.IsPasswordNeverExpiresName] = e.PasswordNeverExpires;
            row[UserEntityStorage.IsStrongPasswordRequiredName] = e.StrongPasswordRequired;
            row[UserEntityStorage.ChangePasswordOnNextSignInName] = e.ChangePasswordOnNextSignIn;
            row[UserEntityStorage.ChangePasswordOnNextSignInWithMFAName] = e.ChangePasswordOnNextSignInWithMfa;
            row[UserEntityStorage.CityName] = e.City;
            row[UserEntityStorage.CountryName] = e.Country;
            row[UserEntityStorage.FirstNameName] = e.FirstName;
            row[UserEntityStorage.LastNameName] = e.LastName;
            row[UserEntityStorage.OfficeName] = e.Office;
            row[UserEntityStorage.PhoneNumberName] = e.PhoneNumber;
            row[UserEntityStorage.ShowInAddressBook] = e.ShowInAddressBook;

            // Item must be set, as Create does through Database.GetItem; the row takes its item
            // and session ids from it.
            row[UserEntityStorage.ItemIdColumnName] = e.Item.ItemId;
            row[UserEntityStorage.SessionIdColumnName] = e.Item.Session.SessionId;

            // Each date is written only when the small-date-time validator accepts it; otherwise
            // the cell stays DBNull.
            if (Common.Services.Time.DateTimeMsSqlValidator.ValidateSmallDateTime(e.CreationDate))
            {
                row[UserEntityStorage.CreationDateName] = e.CreationDate;
            }

            if (Common.Services.Time.DateTimeMsSqlValidator.ValidateSmallDateTime(e.LastSyncTime))
            {
                row[UserEntityStorage.LastSyncTime] = e.LastSyncTime;
            }

            if (Common.Services.Time.DateTimeMsSqlValidator.ValidateSmallDateTime(e.LastPasswordChanged))
            {
                row[UserEntityStorage.LastPasswordChangedColumnName] = e.LastPasswordChanged;
            }

            // All licenses from one Create call of the license storage share a LicenseSetId, so
            // the first license stands for the user's whole set; without licenses the cell stays
            // DBNull.
            if (e.Licenses.Any())
            {
                row[UserEntityStorage.LicenseSetIdColumnName] = e.Licenses.First().LicenseSetId;
            }

            // Only the first sign-in's SignInId is written; with no sign-ins the cell stays
            // DBNull.
            if (e.SignIns.Any())
            {
                row[UserEntityStorage.SignInIdColumnName] = e.SignIns.First().SignInId;
            }

            return row;
        }

        public override ICollection<DataTable> GetData()
        {
            // Returns the same table each call wrapped in a new list, so rows attached afterwards
            // are included.
            return new List<DataTable>() { this.data };
        }
    }
}
