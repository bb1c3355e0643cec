// Added: missing from the tree; written from their callers (the entity storages of this folder):
// the names of the in-memory tables the state-in-time snapshot is uploaded from and of their
// columns. Each column is named as the entity member it holds, as GroupEntityStorage names its own.
namespace Ellavan.O365.AzureAd.StateInTime
{
    internal static class LicenseTableDescription
    {
        public const string TableName = "LicenseTable";
        public const string SkuId = "SkuId";
        public const string ProductName = "ProductName";
        public const string StringSkuId = "StringSkuId";
        public const string ItemId = "ItemId";
        public const string SessionId = "SessionId";
    }

    internal static class LicenseToPlanTableDescription
    {
        public const string TableName = "LicenseToPlanTable";
        public const string Id = "Id";
        public const string PlanSetId = "PlanSetId";
        public const string ServicePlanId = "ServicePlanId";
        public const string ItemId = "ItemId";
        public const string SessionId = "SessionId";
    }

    internal static class IssuerTableDescription
    {
        public const string TableName = "IssuerTable";
        public const string IssuerId = "IssuerId";
        public const string IssuerName = "IssuerName";
        public const string ItemId = "ItemId";
        public const string SessionId = "SessionId";
    }

    public partial class UserEntityStorage
    {
        public const string ObjectIdColumnName = "ObjectId";
        public const string AccountEnabledColumnName = "AccountEnabled";
        public const string DisplayNameColumnName = "DisplayName";
        public const string UserTypeIdColumnName = "UserTypeId";
        public const string IsHybridColumnName = "IsHybrid";
        public const string UserPrincipalNameColumnName = "UserPrincipalName";
        public const string DepartmentColumnName = "Department";
        public const string ManagerColumnName = "Manager";
        public const string ManagerEmailColumnName = "ManagerEmail";
        public const string TitleColumnName = "Title";
        public const string LastPasswordChangedColumnName = "LastPasswordChanged";
        public const string IsPasswordNeverExpiresName = "IsPasswordNeverExpires";
        public const string IsStrongPasswordRequiredName = "IsStrongPasswordRequired";
        public const string ChangePasswordOnNextSignInName = "ChangePasswordOnNextSignIn";
        public const string ChangePasswordOnNextSignInWithMFAName = "ChangePasswordOnNextSignInWithMFA";
        public const string CreationDateName = "CreationDate";
        public const string CityName = "City";
        public const string CountryName = "Country";
        public const string FirstNameName = "FirstName";
        public const string LastNameName = "LastName";
        public const string OfficeName = "Office";
        public const string PhoneNumberName = "PhoneNumber";
        public const string LastSyncTime = "LastSyncTime";
        public const string LicenseSetIdColumnName = "LicenseSetId";
        public const string SignInIdColumnName = "SignInId";
        public const string ShowInAddressBook = "ShowInAddressBook";
        public const string ItemIdColumnName = "ItemId";
        public const string SessionIdColumnName = "SessionId";
    }
}

namespace Resources
{
    /// <summary>
    /// The tables of the sign-in and service plan storages (SignInEntityStorage,
    /// ServicePlanEntityStorage) and their columns, named as the entity members they hold.
    /// </summary>
    internal static class ServiceLogsTableName
    {
        public const string AzureAdServicePlanEntity = "ServicePlanTable";
        public const string AzureAdSignInEntity = "SignInTable";
    }

    internal static class AzureAdSnapshotColumns
    {
        public const string Id = "Id";
        public const string SignInId = "SignInId";
        public const string Issuer = "Issuer";
        public const string SignInType = "SignInType";
        public const string IssuerAssignedId = "IssuerAssignedId";
        public const string PlanId = "PlanId";
        public const string PlanName = "PlanName";
        public const string AppliesTo = "AppliesTo";
        public const string ItemId = "ItemId";
        public const string SessionId = "SessionId";
    }
}
