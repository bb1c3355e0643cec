/*
 * Holds one directory user's snapshot state. UserEntityStorage.Create fills it from a User, and
 * UserEntityStorage later writes it out as a row. Its license and sign-in collections are created
 * once with the object, and callers add to them through Licenses and SignIns, which return those
 * same list instances.
 */
using System;
using System.Collections.Generic;

#pragma warning disable SA1313 // Parameter names must begin with lower-case letter
#pragma warning disable SA1516 // Elements must be separated by a blank line

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class UserEntity : StateInTimeEntity
    {
        private readonly ICollection<UserAssignedLicenseEntity> licenses = new List<UserAssignedLicenseEntity>();

        private readonly ICollection<SignInEntity> signIns = new List<SignInEntity>();

        public UserEntity()
        {
        }

        public Guid ObjectId { get; set; }

        public bool AccountEnabled { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Id that UserEntityStorage obtains for the user's type string through the database
        /// operator, not the type text itself.
        /// </summary>
        public int UserTypeId { get; set; }

        public bool IsHybrid { get; set; }

        public string UserPrincipalName { get; set; }

        public string Department { get; set; }

        public string Manager { get; set; }

        public string ManagerEmail { get; set; }

        public string Title { get; set; }

        public DateTime LastPasswordChanged { get; set; }

        public bool PasswordNeverExpires { get; set; }

        public bool StrongPasswordRequired { get; set; }

        public bool ChangePasswordOnNextSignIn { get; set; }

        public bool ChangePasswordOnNextSignInWithMfa { get; set; }

        public DateTime CreationDate { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Office { get; set; }

        /// <summary>
        /// Business phone numbers joined with commas; stays null when the user has none.
        /// </summary>
        public string PhoneNumber { get; set; }

        public DateTime LastSyncTime { get; set; }

        public ICollection<UserAssignedLicenseEntity> Licenses => this.licenses;

        public ICollection<SignInEntity> SignIns => this.signIns;

        public bool ShowInAddressBook { get; set; }
    }
}
