using System.Collections.Generic;
using Ellavan.O365.Teams.Common.Configuration.Model;

namespace Ellavan.O365.Teams.Common
{
    /// <summary>
    /// Context for ALL sites collector process.
    /// </summary>
    public class AllItemsCollectorContext : CollectorContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AllItemsCollectorContext"/> class.
        /// </summary>
        /// <param name="scopeItems">The scope items.</param>
        public AllItemsCollectorContext(ICollection<ScopeItem> scopeItems)
        {
            // The collection is stored as passed, not copied, so later changes by the caller show
            // through ScopeItems. A null argument is kept as null.
            this.ScopeItems = scopeItems;
        }

        /// <summary>
        /// The setter assigns without checks, so this can also become null after construction.
        /// </summary>
        private ICollection<ScopeItem> scopeItems;

        /// <summary>
        /// All containers ID.
        /// </summary>
        /// <value>
        /// The scope items.
        /// </value>
        public ICollection<ScopeItem> ScopeItems { get => this.scopeItems; set => scopeItems = value; }
            
    }
}
