using System;
using System.Security.Principal;
using Ellavan.O365.MailboxPermissions.Snapshot;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
	/// <summary>
		/// Represents the state of snapshot.
		/// </summary>
	public enum SnapshotState
	{
		/// <summary>
		/// State is undefined
		/// </summary>
		Undefined,

		/// <summary>
		/// Snapshot finished with every item collected.
		/// </summary>
		Complete,
		/// <summary>
		/// Snapshot finished, but some items could not be collected.
		/// </summary>
		PartiallyComplete,
		/// <summary>
		/// Snapshot did not produce usable data.
		/// </summary>
		Failed
	}

    /// <summary>
    /// Flags for the mailbox folder permission masks that specify the rights of a specific account or group.
    /// </summary>
    [Flags]
    public enum MailboxFolderMemberRights
    {
        /// <summary>
        /// No rights.
        /// </summary>
        None = 0,

        /// <summary>
        /// Read items.
        /// </summary>
        ReadItems = 1,

        /// <summary>
        /// Create items.
        /// </summary>
        CreateItems = 2,

        /// <summary>
        /// Create subfolders.
        /// </summary>
        CreateSubfolders = 4,

        /// <summary>
        /// Edit owned items.
        /// </summary>
        EditOwnedItems = 8,

        /// <summary>
        /// Edit all items.
        /// </summary>
        EditAllItems = 16,

        /// <summary>
        /// Delete owned items.
        /// </summary>
        DeleteOwnedItems = 32,

        /// <summary>
        /// Delete all items.
        /// </summary>
        DeleteAllItems = 64,

        /// <summary>
        /// Folder owner.
        /// </summary>
        FolderOwner = 128,

        /// <summary>
        /// Folder contact.
        /// </summary>
        FolderContact = 256,

        /// <summary>
        /// Folder visibility.
        /// </summary>
        FolderVisible = 0x10000,
    }
}

namespace Ellavan.O365.ExchangeOnline
{
    /// <summary>
    /// Represents a contract to provide permission's provider aimed to provide group membership information, taking into account groups nested in the group specified.
    /// </summary>
    public interface IMembershipProvider
    {
        /// <summary>
        /// Return membership structure defined for the account specified.
        /// </summary>
        /// <param name="sid">SID of the account for which membership is retreived.</param>
        /// <returns>Security group containing group collection.</returns>
        SecurityGroup GetMembership(SecurityIdentifier sid);
    }
}
