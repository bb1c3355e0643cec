/*
 * Holds the site-collection filters, thread and paging limits, and request modes used when
 * collecting sites. It also holds a read-only holder for one site's three request modes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.O365.Spa.Sit.Collect.Configuration
{
    public class SitConfiguration
    {
        /// <summary>
        /// Collections start empty, so an instance built directly never has null here; the
        /// converter replaces them with what the external settings return.
        /// </summary>
        public ICollection<string> ExcludeSiteCollections { get; set; } = new Collection<string>();
        /// <summary>
        /// The initial sets use the default case-sensitive string comparer, so duplicate entries
        /// collapse only when they match exactly.
        /// </summary>
        public HashSet<string> IncludeSiteCollections { get; set; } = new HashSet<string>();
        public HashSet<string> IncludeSharingListContentTypes { get; set; } = new HashSet<string>();
        public bool AllTenant { get; set; }
        public ICollection<string> OmitUrls { get; set; } = new Collection<string>();
        public bool CollectListItems { get; set; }
        public int ThreadsCount { get; set; }
        public int ListItemsRowLimit { get; set; }
        public ScType SiteType { get; set; }
        public ICollection<ScRequestMode> ScRequestModes { get; set; } = new Collection<ScRequestMode>();
    }

    /// <summary>
    /// All three modes are fixed in the constructor and exposed read-only, so an instance cannot
    /// change after creation.
    /// </summary>
    public class SiteRequestModes
    {
        private readonly UsersRequestMode _usersRequestMode;
        private readonly ListsRequestMode _listsRequestMode;
        private readonly ListitemRequestMode _listitemRequestMode;

        public SiteRequestModes(
            UsersRequestMode usersRequestMode,
            ListsRequestMode listsRequestMode,
            ListitemRequestMode listitemRequestMode)
        {
            _usersRequestMode = usersRequestMode;
            _listsRequestMode = listsRequestMode;
            _listitemRequestMode = listitemRequestMode;
        }

        public UsersRequestMode UsersRequestMode => _usersRequestMode;
        public ListsRequestMode ListsRequestMode => _listsRequestMode;
        public ListitemRequestMode ListitemRequestMode => _listitemRequestMode;
    }
}
