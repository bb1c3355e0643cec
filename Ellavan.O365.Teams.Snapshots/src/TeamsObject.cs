/*
 * Base for objects identified by a Guid. It also serves as an equality comparer that equates and
 * hashes objects by ObjectId only; a null argument throws NullReferenceException.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Teams.Snapshots
{
    public abstract class TeamsObject :IEqualityComparer<TeamsObject>
    {
        private readonly Guid objectId;

        protected TeamsObject(Guid objectId) => this.objectId = objectId;

        public Guid ObjectId => objectId;

        public bool Equals(TeamsObject x, TeamsObject y) => x.ObjectId.Equals(y.ObjectId);

        public int GetHashCode(TeamsObject obj) => obj.ObjectId.GetHashCode();
    }
}
