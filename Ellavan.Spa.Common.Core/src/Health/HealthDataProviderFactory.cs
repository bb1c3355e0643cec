using System.IO;
using System.Text;
using Ellavan.Spa.Common.Core.HostHealth;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.StorageAccessors;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Health
{
    /// <summary>
    /// Factory patterns implementation for creation health data provider instance.
    /// </summary>
    public class HealthDataProviderFactory
    {
        #region Fields

        /// <summary>
        /// UTF-8 is used without a byte order mark, so the file starts directly with the JSON text.
        /// </summary>
        private static readonly Encoding DefaultHealthDataEncoding = new UTF8Encoding(false);

        private bool lazyLoading;
        private readonly IThreadingModel threadingModel;

        #endregion
        #region .ctor

        /// <summary>
        /// The threading model is not checked for null here; a null one fails only when Create
        /// calls CreateLockObject.
        /// </summary>
        public HealthDataProviderFactory(IThreadingModel threadingModel)
        {
            this.threadingModel = threadingModel;
            LazyLoading = false;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Indicates whether to use lazy initialization or not while creating the component health data provider.
        /// </summary>
        public bool LazyLoading
        {
            get { return lazyLoading; }
            set { lazyLoading = value; }
        }

        /// <summary>
        /// Creates instance of the health data provider with regular storage accessor.
        /// </summary>
        /// <param name="rootPath">Root path of the utility component that should use HealthDataProvider.</param>
        /// <param name="context">
        /// Logging data writer with storage mechanism abstraction <see cref="LogEventInfo"/>.
        /// </param>
        /// <returns>HealthDataProvider instance.</returns>
        public IHealthDataProvider Create(string rootPath, ResourceWrapper<IDataSetWriter<LogEventInfo>> context)
        {
            string fileName = GetDefaultFileName(rootPath);

            // The recreate decorator receives a factory that builds a new accessor for the same
            // file name, so it can replace the accessor it wraps.
            return new HealthDataProvider(
                new StorageAccessorRecreateDecorator<HealthData>(
                    GetDefaultStorageAccessor(fileName),
                    new CreationPolicyAdapter<IStorageAccessor<HealthData>>(() => GetDefaultStorageAccessor(fileName)), fileName),
                LazyLoading,
                context,
                threadingModel.CreateLockObject());
        }

        /// <summary>
        /// Creates instance of the health data provider with custom storage accessor.
        /// </summary>
        /// <param name="storageAccessor">The storage accessor which will be used for component health information persistence.</param>
        /// <param name="context">
        /// Logging data writer with storage mechanism abstraction <see cref="LogEventInfo"/>.
        /// </param>
        /// <returns>HealthDataProvider instance.</returns>
        public IHealthDataProvider Create(IStorageAccessor<HealthData> storageAccessor, ResourceWrapper < IDataSetWriter < LogEventInfo > > context)
        {
            return new HealthDataProvider(storageAccessor, LazyLoading, context, threadingModel.CreateLockObject());
        }

        /// <summary>
        /// Creates and returns default health data provider that uses file storage accessor.
        /// </summary>
        /// <param name="rootPath">
        /// Defines location (absolute path) of the component that is created health data provider.
        /// </param>
        /// <param name="threadingModel">
        /// Model of sharing access decision in multi-thread environment.
        /// </param>
        /// <param name="logWriter">
        /// Logging data writer with storage mechanism abstraction <see cref="LogEventInfo"/>.
        /// </param>
        /// <returns>The default health data provider instance.</returns>
        public static IHealthDataProvider GetDefault(string rootPath, IThreadingModel threadingModel, IDataSetWriter<LogEventInfo> logWriter)
        {
            IHealthDataProvider provider;

            // This overload uses the plain file accessor without the recreate decorator that the
            // instance Create method adds.
            var healthDataAccessor = GetDefaultStorageAccessor(GetDefaultFileName(rootPath));

            HealthDataProviderFactory factory = new HealthDataProviderFactory(threadingModel) { LazyLoading = false };

            // The false argument is passed through to the wrapper helper, and the created wrapper
            // is handed to the provider.
            ResourceWrapper<IDataSetWriter<LogEventInfo>> wrapper = WrappersHelper.CreateResourceWrapper(logWriter, false);

            try
            {
                provider = factory.Create(healthDataAccessor, wrapper);
            }
            catch
            {
                // If construction fails, for example when eager loading cannot read the file, the
                // wrapper is disposed so it does not leak, and the exception is rethrown.
                wrapper.Dispose();
                throw;
            }

            return provider;
        }

        /// <summary>
        /// Creates and returns default health data provider that uses file storage accessor.
        /// </summary>
        /// <param name="storageAccessor">
        /// The storage for access to health data.
        /// </param>
        /// <param name="threadingModel">
        /// Model of sharing access decision in multi-thread environment.
        /// </param>
        /// <param name="logWriter">
        /// Logging data writer with storage mechanism abstraction <see cref="LogEventInfo"/>.
        /// </param>
        /// <returns>The default health data provider instance.</returns>
        public static IHealthDataProvider GetDefault(IStorageAccessor<HealthData> storageAccessor, IThreadingModel threadingModel, IDataSetWriter<LogEventInfo> logWriter)
        {
            IHealthDataProvider provider;

            HealthDataProviderFactory factory = new HealthDataProviderFactory(threadingModel) { LazyLoading = false };

            var wrapper = WrappersHelper.CreateResourceWrapper(logWriter, false);

            try
            {
                provider = factory.Create(storageAccessor, wrapper);
            }
            catch
            {
                wrapper.Dispose();
                throw;
            }

            return provider;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Gets the default file name for the component health data storage creation.
        /// </summary>
        /// <param name="path">
        /// The absolute path to the component.
        /// </param>
        /// <returns>Filename.</returns>
        public static string GetDefaultFileName(string path)
        {
            // The file name is fixed, so every provider built for the same root path shares one
            // file.
            string fileName = Path.Combine(path, "HealthData.dat");
            return fileName;
        }

        /// <summary>
        /// Creates default storage accessor for component health data storing.
        /// </summary>
        /// <param name="fileName">Identifies the store for the component health data.</param>
        /// <returns>The storage accessor of type <see cref="FileStorageAccessor{HealthData}"/></returns>
        public static IStorageAccessor<HealthData> GetDefaultStorageAccessor(string fileName)
        {
            // Health data is written as JSON, even though the file has a .dat extension.
            var storageAccessor = new FileStorageAccessor<HealthData>(fileName,
                DefaultHealthDataEncoding, new JsonObjectSerializer<HealthData>(), true);

            return storageAccessor;
        }

        #endregion
    }
}
