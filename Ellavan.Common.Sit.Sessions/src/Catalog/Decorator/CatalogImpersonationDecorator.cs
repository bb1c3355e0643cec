using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Impersonation;

namespace Ellavan.Common.Sit.Sessions.Catalog.Decorator
{
    /// <summary>
    /// Provides a base decorator for <see cref="ICatalog{TKey, TItem}"/> using the <see cref="Impersonable"/> feature to provide impersonation of users.
    /// </summary>
    internal abstract class CatalogImpersonationDecorator<TKey, TItem> : Impersonable, ICatalog<TKey, TItem>
    {
        readonly ICatalog<TKey, TItem> catalog;

        /// <summary>
        /// Initializes a new instance of the <see cref="CatalogImpersonationDecorator{TKey, TItem}"/> class.
        /// </summary>
        /// <param name="catalog">The catalog to decorate.</param>
        /// <param name="policy">A policy that determines what user to impersonate when invoking an operation.</param>
        public CatalogImpersonationDecorator(ICatalog<TKey, TItem> catalog,
            Common.Sit.CreationPolicy.ICreationPolicy<Common.Sit.Impersonation.ImpersonationToken> policy)
           : base(policy)
        {
            // A null catalog fails here at construction rather than on the first operation.
            this.catalog = Throw.IfNullElseReturn(catalog, nameof(catalog));
        }

        /// <inheritdoc />
        public IDictionary<TKey, TItem> Items
        {
            get
            {
                // Each access opens a fresh impersonation context, so repeated reads each pay for
                // impersonation and may see different contents.
                using (CreateImpersonationContext())
                {
                    // The inner dictionary is read and every item decorated while still
                    // impersonating, so folder enumeration and item construction both run as the
                    // chosen user; ToDictionary copies eagerly before the context is disposed.
                    return catalog.Items.ToDictionary(pair => pair.Key, pair => Decorate(pair.Value));
                }
            }
        }

        /// <summary>
        /// Creates the item associated with the specified key and returns its decorated instance.
        /// </summary>
        /// <param name="key">The key of the item to create.</param>
        /// <returns>The decorated item.</returns>
        public TItem Create(TKey key)
        {
            using (CreateImpersonationContext())
            {
                // Creation and decoration both happen inside the impersonation scope; the caller
                // only ever receives the decorated item.
                return Decorate(catalog.Create(key));
            }
        }

        /// <summary>
        /// Deletes the item associated with the specified key from the <see cref="ICatalog{TKey, TItem}"/>.
        /// </summary>
        /// <param name="key">The key to delete.</param>
        public void Delete(TKey key)
        {
            using (CreateImpersonationContext())
            {
                // Deletion runs under the impersonated account, so file system permissions are
                // those of the user the policy picks.
                catalog.Delete(key);
            }
        }

        /// <summary>
        /// Given an item, the method is expected to return a decorated instance of type <typeparamref name="TItem"/>.
        /// </summary>
        /// <param name="item">The item to decorate.</param>
        /// <returns>The decorated item.</returns>
        protected abstract TItem Decorate(TItem item);
    }
}
