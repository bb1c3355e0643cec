/*
 * String constants naming database fields, in groups: user account and profile fields, password
 * settings, sign-in identities, roles and members, SKUs and service plans, group attributes, and
 * tree and session keys. Each constant's value is the same text as its identifier. Because these
 * are const, callers compile the values in, so changing a value changes the name every caller in
 * this assembly uses. The class is internal, so it can be used only inside this assembly.
 */
namespace Ellavan.O365.AzureAd.StateInTime
{
    internal static class DatabaseNames
    {
        public const string ObjectId = "ObjectId";
        public const string AccountEnabled = "AccountEnabled";
        public const string UserTypeId = "UserTypeId";
        public const string IsHybrid = "IsHybrid";
        public const string UserPrincipalName = "UserPrincipalName";
        public const string Department = "Department";
        public const string Manager = "Manager";
        public const string ManagerEmail = "ManagerEmail";
        public const string Title = "Title";

        /// <summary>
        /// Password settings and password-change flags.
        /// </summary>
        public const string PasswordNeverExpires = "PasswordNeverExpires";
        public const string StrongPasswordRequired = "StrongPasswordRequired";
        public const string LastPasswordChanged = "LastPasswordChanged";
        public const string ChangePasswordOnNextSignIn = "ChangePasswordOnNextSignIn";
        public const string ChangePasswordOnNextSignInWithMfa = "ChangePasswordOnNextSignInWithMfa";

        /// <summary>
        /// Profile, sync and license-set fields.
        /// </summary>
        public const string CreationDate = "CreationDate";
        public const string City = "City";
        public const string Country = "Country";
        public const string FirstName = "FirstName";
        public const string LastName = "LastName";
        public const string Office = "Office";
        public const string PhoneNumber = "PhoneNumber";
        public const string LastSyncTime = "LastSyncTime";
        public const string LicenseSetId = "LicenseSetId";
        public const string ShowInAddressList = "ShowInAddressList";

        /// <summary>
        /// Sign-in identity fields; the issuer and the sign-in type are each stored as both an id
        /// and a name.
        /// </summary>
        public const string IssuerId = "IssuerId";
        public const string IssuerName = "IssuerName";
        public const string SignInId = "SignInId";
        public const string SignInTypeId = "SignInTypeId";
        public const string SignInTypeName = "SignInTypeName";

        public const string IssuerAssignedId = "IssuerAssignedId";

        /// <summary>
        /// Role fields, together with the member id used to link a member.
        /// </summary>
        public const string RoleId = "RoleId";
        public const string DisplayName = "DisplayName";
        public const string Description = "Description";
        public const string MemberId = "MemberId";

        /// <summary>
        /// SKU fields: a general Id, the SkuId, a string id and a product name.
        /// </summary>
        public const string Id = "Id";
        public const string SkuId = "SkuId";
        public const string StringId = "StringId";
        public const string ProductName = "ProductName";

        /// <summary>
        /// Service plan fields; AppliesTo pairs with the applicability enums.
        /// </summary>
        public const string PlanId = "PlanId";
        public const string PlanName = "PlanName";
        public const string AppliesTo = "AppliesTo";

        public const string ServicePlanId = "ServicePlanId";
        public const string ServicePlanSetId = "ServicePlanSetId";

        /// <summary>
        /// Group flags, group type and membership rule.
        /// </summary>
        public const string SecurityEnabled = "SecurityEnabled";
        public const string MailEnabled = "MailEnabled";
        public const string GroupType = "GroupType";
        public const string MembershipRule = "MembershipRule";

        public const string GroupId = "GroupId";
        public const string ObjectType = "ObjectType";

        /// <summary>
        /// Tree and session keys: a tree id, Left and Right values, an item id and a session id.
        /// </summary>
        public const string TreeId = "TreeId";
        public const string Left = "Left";
        public const string Right = "Right";
        public const string ItemId = "ItemId";
        public const string SessionId = "SessionId";
    }
}
