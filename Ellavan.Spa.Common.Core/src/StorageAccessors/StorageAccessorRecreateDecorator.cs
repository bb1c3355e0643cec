namespace Ellavan.Spa.Common.Core.StorageAccessors
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;
    using System.Xml;

    using global::Common.Logging;

    using Ellavan.Spa.Common.Core.Properties;

    /// <summary>
    /// Recreates the wrapped <see cref="IStorageAccessor{TKey}"/> in case of exceptions defined in <see cref="ShouldRecreate"/>.
    /// </summary>
    /// <typeparam name="TKey">The type of the storage accessor key.</typeparam>
    public class StorageAccessorRecreateDecorator<TKey> : IStorageAccessor<TKey>
    {
        /// <summary>
        /// Each instance gets its own logger; the field is not static.
        /// </summary>
        private readonly ILog m_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Not readonly, because a recreation replaces the wrapped accessor.
        /// </summary>
        private IStorageAccessor<TKey> m_target;

        private readonly ICreationPolicy<IStorageAccessor<TKey>> m_factory;

        private readonly string m_fileName;

        /// <summary>
        /// Initializes a new instance of the StorageAccessorRecreateDecorator class.
        /// </summary>
        /// <param name="target">A target storage accessor.</param>
        /// <param name="factory">A factory method for initial creation and further recreation of <paramref name="target"/>.</param>
        /// <param name="fileName">A name of the wrapped file.</param>
        public StorageAccessorRecreateDecorator(
            IStorageAccessor<TKey> target,
            ICreationPolicy<IStorageAccessor<TKey>> factory,
            string fileName)
        {
            this.m_target = target;

            this.m_factory = factory;

            this.m_fileName = fileName;
        }

        /// <inheritdoc />
        public TKey Get()
        {
            var loaded = default(TKey);

            try
            {
                loaded = this.m_target.Get();
            }
            catch (Exception exception)
            {
                // Only a serialization or XML failure means the stored file is damaged. Recreation
                // deletes the file and builds a new accessor, and then the call is retried once.
                // If the retry throws, the exception propagates with no further recreation.
                if (this.ShouldRecreate(exception))
                {
                    this.m_target = this.Recreate(exception);

                    loaded = this.m_target.Get();
                }
                else
                {
                    throw;
                }
            }

            return loaded;
        }

        /// <inheritdoc />
        public void Set(TKey obj)
        {
            try
            {
                this.m_target.Set(obj);
            }
            catch (Exception exception)
            {
                if (this.ShouldRecreate(exception))
                {
                    // The value is written again to the fresh accessor, so the new file holds the
                    // value that was meant to be stored.
                    this.m_target = this.Recreate(exception);

                    this.m_target.Set(obj);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <inheritdoc />
        public void Delete()
        {
            try
            {
                this.m_target.Delete();
            }
            catch (Exception exception)
            {
                // There is no retry here, because recreation already deleted the file.
                if (this.ShouldRecreate(exception))
                {
                    this.m_target = this.Recreate(exception);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Checks whether wrapped file should be recreated or the exception should be rethrown.
        /// </summary>
        /// <param name="exception">An exception.</param>
        /// <returns><c>True</c> if should be recreated or <c>False</c> if the exception should be rethrown.</returns>
        /// <remarks>
        /// The <seealso cref="SerializationException"/> and <seealso cref="XmlException"/> are the only exceptions which 
        /// cause the recreation.
        /// All other exceptions are rethrown.
        /// </remarks>
        private bool ShouldRecreate(Exception exception)
        {
            return exception is SerializationException || exception is XmlException;
        }

        private IStorageAccessor<TKey> Recreate(Exception exception)
        {
            var message = string.Format(
                CultureInfo.InvariantCulture,
                "{0}: {1}",
                Resources.RecreatedStorage,
                this.m_fileName);

            // The exception is logged before the file is deleted, so the cause of the data loss
            // stays in the log.
            this.m_logger.Warn(exception);

            this.m_logger.Warn(message);

            // The damaged file is removed before the factory runs, so the new accessor starts from
            // an empty store.
            FileUtils.DeleteFile(this.m_fileName, true);

            return this.m_factory.Create();
        }
    }
}
