/*
 * Describes a directory role by its text fields and the object ids of its members; the member list
 * starts empty.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class DirectoryRole : AzureAdObject
    {
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string RoleTemplateId { get; set; }
        public List<Guid> Members { get; set; } = new List<Guid>();
    }
}
