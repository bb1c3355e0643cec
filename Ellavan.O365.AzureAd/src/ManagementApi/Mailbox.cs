/*
 * Plain data holder for a mailbox's identifier and its owner's SID and user principal name; the
 * properties only store and return values, with no validation.
 */
using System;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class Mailbox
    {
        private Guid _id;
        private string _ownerSid;
        private string _ownerUpn;

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string OwnerSid
        {
            get { return _ownerSid; }
            set { _ownerSid = value; }
        }

        /// <summary>
        /// Email address (userPrincipalName) of the given mailbox
        /// </summary>
        public string OwnerUpn
        {
            get { return _ownerUpn; }
            set { _ownerUpn = value; }
        }
    }
}
