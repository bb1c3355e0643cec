/*
 * Team whose display name and email are fixed at construction; the Guid comes from the caller,
 * which in the writer is a freshly generated id.
 */
using System;
using System.Diagnostics; 

namespace Ellavan.O365.Teams.Snapshots.AzureAD.Model
{
    [DebuggerDisplay("{Name} ({Email})")]
    public class Team : AzureAdObject
    {
        private readonly string name;
        private readonly string email;

        public Team(Guid objectId, string name, string email) : base(objectId)
        {
            this.name = name;
            this.email = email;
        }

        public string Name => name;

        public string Email => email;
    }
}
