/*
 * A SharePoint Online team identified by the Guid kept in TeamsObject. Name, url, original id and
 * email are fixed at construction. The documents, shared-by entries and permissions start empty
 * and are filled afterwards. Their getters have no setters, so callers can change the contents of
 * these collections but cannot replace them. The loader adds documents first, because shared-by
 * and permission rows look documents up by their integer key.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.O365.Teams.Common;

#endregion

namespace Ellavan.O365.Teams.Snapshots.SharePointOnline.Model
{
    [DebuggerDisplay("{Name}")]
    public class Team : TeamsObject
    {
        /// <summary>
        /// Pairs a property name with its OData type, such as "OriginalId" with "Edm.Guid".
        /// </summary>
        public static (string Name, string SODataType) OriginalIdProperty = ("OriginalId", "Edm.Guid");

        public static (string Name, string SODataType) EmailProperty = ("Email", "Edm.String");

        private readonly string name;
        private readonly string url;
        private readonly string originalId;
        private readonly string email;

        /// <summary>
        /// Keyed by the document's integer id from its row; adding a duplicate key throws
        /// ArgumentException.
        /// </summary>
        private readonly Dictionary<Int32, Document> documents;
        private readonly List<SharedBy> shareds;
        private readonly List<Permission> permissions;

        public Team(Guid objectId, string name, string url, string originalId, string email) : base(objectId)
        {
            this.name = name;
            this.url = url;
            this.originalId = originalId;
            this.email = email;
            this.documents = new Dictionary<int, Document>();
            this.permissions = new List<Permission>();
            this.shareds = new List<SharedBy>();
        }

        public string Name => this.name;

        public string Url => this.url;

        public string OriginalId => this.originalId;

        public string Email => this.email;

        public Dictionary<int, Document> Documents => this.documents;

        public List<SharedBy> Shareds => this.shareds;

        public List<Permission> Permissions => this.permissions;
    }
}
