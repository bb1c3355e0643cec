/*
 * User whose Guid is fixed at construction, while name and UPN can be set afterwards and start out
 * null.
 */
using System;
using System.Diagnostics;

namespace Ellavan.O365.Teams.Snapshots.AzureAD.Model
{
    [DebuggerDisplay("{Name}")]
    public class User : AzureAdObject
    {
        private string name;
        private string upn;

        public User(Guid objectId) : base(objectId)
        {
        }

        public string Name { get => name; set => name = value; }

        public string UPN { get => upn; set => upn = value; }
    }
}
