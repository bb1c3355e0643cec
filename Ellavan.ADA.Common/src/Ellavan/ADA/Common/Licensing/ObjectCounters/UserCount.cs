/*
 * ObjectsCount fixed to ObjectType.User that can also carry per-folder user tallies.
 */
using System.Collections.Generic;

using Ellavan.AuditCore;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.Connection;
using Ellavan.Common.ActiveDirectory.Connectors;

using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.ADA.Common.ActiveDirectoryServices.Management.Model;
using Ellavan.ADA.Common.ConfigServerHelpers;

namespace Ellavan.ADA.Common.Licensing.ObjectCounters
{
    public class UserCount : ObjectsCount
    {
        public UserCount()
            : base(ObjectType.User)
        {
        }

        /// <summary>
        /// Maps a folder path to the number of users found under it. It stays null unless the
        /// creator assigns a dictionary, as MspLicencedUserCounter does.
        /// </summary>
        public Dictionary<string, int> FoldersUsersCount { get; set; }
    }
}
