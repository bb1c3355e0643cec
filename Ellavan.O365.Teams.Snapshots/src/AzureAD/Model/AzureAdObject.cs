/*
 * Base for teams and users that adds a set of StateProperty objects to TeamsObject. StateProperty
 * does not override equality, so the set keeps every distinct instance, even two with the same
 * internal name.
 */
using System.Collections.Generic;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Snapshots.AzureAD.Model
{
    public abstract class AzureAdObject : TeamsObject
    {
        private readonly HashSet<StateProperty> properties;

        protected AzureAdObject(System.Guid objectId) : base(objectId)
        {
            this.properties = new HashSet<StateProperty>();
        }

        public HashSet<StateProperty> Properties => properties;

        public void AddProperties(IEnumerable<StateProperty> properties)
        {
            properties.ForEach(_ => Properties.Add(_));
        }
    }
}
