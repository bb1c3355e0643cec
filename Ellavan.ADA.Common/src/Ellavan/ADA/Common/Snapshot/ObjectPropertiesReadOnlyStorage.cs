/*
 * Serves object property records from a line-based text stream through a map that links keys of
 * type T to stream positions. Each lookup seeks the reader to a mapped position, reads one line
 * and passes it to the subclass's CreateContext, which wraps it as a context. The position is set
 * just before each read, so several storages can share one reader without losing their place
 * between yields. The reader is disposed only if the constructor was told to do so.
 */
namespace Ellavan.ADA.Common.Snapshot
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Security.Principal;

    using Ellavan.Common.ActiveDirectory;
    using Ellavan.Common.Services.IO;

    public abstract class ObjectPropertiesReadOnlyStorage<T> : IObjectPropertiesReadOnlyStorage<T>
    {
        #region Fields

        private PositionableStreamReader contents;

        private IObjectPropertiesStorageMap<T> map;

        /// <summary>
        /// False by default, so a reader shared with other storages stays open when this one is
        /// disposed.
        /// </summary>
        private bool needToDispose;

        #endregion

        #region Constructors and Destructors

        protected ObjectPropertiesReadOnlyStorage(IObjectPropertiesStorageMap<T> map, PositionableStreamReader reader, bool dispose = false)
        {
            this.map = map;
            this.contents = reader;
            this.needToDispose = dispose;
        }

        #endregion

        #region Public Methods and Operators

        public IEnumerable<IObjectPropertiesContext> GetObjectProperties(T id)
        {
            // An id that is not in the map gives an empty sequence, not null, and never touches
            // the stream.
            if (this.map.TryQueryMap(id, out MapQuery query))
            {
                foreach (MapRow row in query.Rows)
                {
                    this.contents.Position = row.Position;
                    yield return this.CreateContext(this.contents.ReadLine());
                }
            }
        }

        /// <summary>
        /// Walks every row in the map's own enumeration order, reading one line per row.
        /// </summary>
        public IEnumerable<IObjectPropertiesContext> StorageObjects
        {
            get
            {
                foreach (MapRow row in this.map)
                {
                    this.contents.Position = row.Position;
                    yield return this.CreateContext(this.contents.ReadLine());
                }
            }
        }

        public bool Contains(T id)
        {
            // Checks only the map and does no stream reads.
            return this.map.TryQueryMap(id, out _);
        }

        public virtual void Dispose()
        {
            // Without this flag the reader is left to whoever owns it.
            if (this.needToDispose)
            {
                this.contents.Dispose();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Receives the single raw line read at a mapped row position.
        /// </summary>
        protected abstract IObjectPropertiesContext CreateContext(string contents);

        #endregion
    }
}
