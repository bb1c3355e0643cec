/*
 * One row of a mapping table, holding an inner name, its friendly name and a store flag.
 */
using System.Linq;

namespace Ellavan.O365.Teams.Snapshots.AzureAD
{
    internal class PropertyMapping
    {
        private readonly string innerName;
        private readonly string friendlyName;
        private readonly string[] pathItems;
        private readonly bool storeToProperty;

        /// <summary>
        /// A null friendly name falls back to the inner name. The inner name is split on dots with
        /// each piece trimmed, so "a . b" gives path items a and b. A null inner name throws on
        /// Split.
        /// </summary>
        public PropertyMapping(string innerName, string friendlyName = null, bool storeToProperty = true)
        {
            this.innerName = innerName;
            this.friendlyName = friendlyName ?? innerName;
            this.storeToProperty = storeToProperty;
            this.pathItems = innerName.Split('.').Select(_ => _.Trim()).ToArray();
        }

        public string InnerName => innerName;

        public string FriendlyName => friendlyName;

        public string[] PathItems => pathItems;

        public bool StoreToProperties => storeToProperty;
    }
}
