/*
 * Holds one directory user's snapshot, filled property by property by UserConverter from a stored
 * line. The list properties start as empty lists, so the converter can Add entries to them
 * directly.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    using System;
    using System.Collections.Generic;

    public class User : AzureAdObject
    {
        public User()
        {
        }

        public bool AccountEnabled { get; set; }

        public string DisplayName { get; set; }

        public string UserType { get; set; }

        public bool OnPremisesSyncEnabled { get; set; }

        public string UserPrincipalName { get; set; }

        public string Mail { get; set; }

        public string Department { get; set; }

        /// <summary>
        /// UserConverter sets this only from the first entry of a non-empty stored manager list;
        /// otherwise it stays Guid.Empty.
        /// </summary>
        public Guid ManagerId { get; set; }

        /// <summary>
        /// UserConverter does not fill this, so it is null right after conversion.
        /// </summary>
        public User Manager { get; set; }

        public string JobTitle { get; set; }

        public DateTimeOffset LastPasswordChangeDateTime { get; set; }

        /// <summary>
        /// Set from the stored password policy list; stays false when no entry matches.
        /// </summary>
        public bool PasswordNeverExpires { get; set; }

        public bool StrongPasswordRequired { get; set; }

        public bool ChangePasswordNextSignIn { get; set; }

        public bool ChangePasswordNextSignInWithMfa { get; set; }

        public DateTimeOffset CreatedDateTime { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Office { get; set; }

        /// <summary>
        /// UserConverter replaces this list whole with the stored phones value.
        /// </summary>
        public List<String> BusinessPhones { get; set; } = new List<string>();

        public string MobilePhone { get; set; }

        public DateTimeOffset OnPremisesLastSyncDateTime { get; set; }

        /// <summary>
        /// UserConverter forces this to false when Mail is null or empty, whatever the stored flag
        /// says.
        /// </summary>
        public bool ShowInAddressList { get; set; }

        public List<Identity> Identities
        {
            get;
            set;
        } = new List<Identity>();

        public List<AssignedLicense> AssignedLicenses
        {
            get;
            set;
        } = new List<AssignedLicense>();

        public List<AssignedPlan> AssignedPlans
        {
            get;
            set;
        } = new List<AssignedPlan>();
    }
}
